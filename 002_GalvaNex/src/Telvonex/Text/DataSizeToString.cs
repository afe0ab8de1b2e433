using System.Globalization;

namespace Telvonex.Text
{
    /// <summary>
    /// Contains helper methods to show data sizes for users in convenient
    /// sizes and units.
    /// </summary>
    public static class DataSizeToString
    {
        /// <summary>
        /// Gets a string that represents a byte data size.
        /// </summary>
        /// <param name="size">
        /// The original data size in bytes.
        /// </param>
        /// <returns>
        /// A view friendly data size string.
        /// </returns>
        public static string GetByteSizeText(long size)
        {
            // A negative size wraps to a very large ulong and is shown as many terabytes; callers
            // are expected to pass sizes of zero or more.
            return GetByteSizeText((ulong)size);
        }

        /// <summary>
        /// Gets a string that represents a byte data size.
        /// </summary>
        /// <param name="size">
        /// The original data size in bytes.
        /// </param>
        /// <returns>
        /// A view friendly data size string.
        /// </returns>
        public static string GetByteSizeText(int size)
        {
            return GetByteSizeText((ulong)size);
        }

        /// <summary>
        /// Gets a string that represents a byte data size.
        /// </summary>
        /// <param name="size">
        /// The original data size in bytes.
        /// </param>
        /// <returns>
        /// A view friendly data size string.
        /// </returns>
        /// <remarks>
        /// Insignificant bytes have been removed from the output. E.g. 899
        /// bytes is not show as 899.43 bytes.
        /// </remarks>
        public static string GetByteSizeText(ulong size)
        {
            // Binary units. For example 1610612736 bytes is 1.5 GiB and is shown as "1.50 GB".
            if (size >= DataSize.Terabyte)
            {
                double fSize = size / (double)DataSize.Terabyte;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} TB",
                    GetFractionString(fSize));
            }

            if (size >= DataSize.Gigabyte)
            {
                double fSize = size / (double)DataSize.Gigabyte;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} GB",
                    GetFractionString(fSize));
            }

            if (size >= DataSize.Megabyte)
            {
                double fSize = size / (double)DataSize.Megabyte;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} MB",
                    GetFractionString(fSize));
            }

            if (size >= DataSize.Kilobyte)
            {
                double fSize = size / (double)DataSize.Kilobyte;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} KB",
                    GetFractionString(fSize));
            }

            // 0-1 kB
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} B",
                size);
        }

        /// <summary>
        /// Gets a string that represents a bit data size.
        /// </summary>
        /// <param name="size">
        /// The original data size in bits.
        /// </param>
        /// <returns>
        /// A view friendly data size string.
        /// </returns>
        /// <remarks>
        /// <para>
        /// Bit size units only are available - B for byte is not used.
        /// </para>
        /// <para>
        /// Insignificant bytes have been removed from the output. E.g. 899
        /// bytes is not show as 899.43 bytes.
        /// </para>
        /// </remarks>
        public static string GetBitSizeText(ulong size)
        {
            // Decimal units are used for bits, unlike the 1024-based byte steps, so 1500000 bits
            // is shown as "1.50 Mbit".
            if (size >= DataSize.Terabit)
            {
                double fSize = size / (double)DataSize.Terabit;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} Tbit",
                    GetFractionString(fSize));
            }

            if (size >= DataSize.Gigabit)
            {
                double fSize = size / (double)DataSize.Gigabit;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} Gbit",
                    GetFractionString(fSize));
            }

            if (size >= DataSize.Megabit)
            {
                double fSize = size / (double)DataSize.Megabit;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} Mbit",
                    GetFractionString(fSize));
            }

            if (size >= DataSize.Kilobit)
            {
                double fSize = size / (double)DataSize.Kilobit;
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "{0} Kbit",
                    GetFractionString(fSize));
            }

            // 0-1 kbps
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0} bit",
                size);
        }

        /// <summary>
        /// Gets a decimal fraction of a double value in a string format with
        /// necessary decimals.
        /// </summary>
        /// <param name="d">
        /// The double to convert to a string.
        /// </param>
        /// <returns>
        /// A representation of the specified value.
        /// </returns>
        /// <remarks>
        /// <para>
        /// For values equal to or over 100, no decimals are shown.
        /// </para>
        /// <para>
        /// For values equal to or over 10 but under 100, one decimal is shown.
        /// </para>
        /// <para>
        /// For the rest small values, two decimals are shown.
        /// </para>
        /// </remarks>
        private static string GetFractionString(double d)
        {
            return d.ToString(
                GetFractionFormatString(d),
                CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets a format string that can be used with a double value's ToString
        /// method.
        /// </summary>
        /// <param name="d">
        /// The value that is to be formatted.
        /// </param>
        /// <returns>
        /// A format string that can be used with a double value's ToString
        /// method.
        /// </returns>
        private static string GetFractionFormatString(double d)
        {
            // Values are rounded, so 99.96 is shown as "100.0" with one decimal since it is below
            // 100 before rounding.
            if (d >= 100)
            {
                return "F0";
            }

            if (d >= 10)
            {
                return "F1";
            }

            return "F2";
        }
    }
}
