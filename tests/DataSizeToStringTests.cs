/*
 * Pins the text that DataSizeToString gives. Byte sizes step by 1024 and bit sizes by 1000, and
 * values below the first step are printed whole. Above it, fewer decimals are kept as the leading
 * number grows: 1.00, then 10.0, then 100.
 */
using Telvonex.Text;
using Xunit;

namespace Program.Tests
{
    public class DataSizeToStringTests
    {
        [Theory]
        [InlineData(0UL, "0 B")]
        [InlineData(1023UL, "1023 B")]
        [InlineData(1024UL, "1.00 KB")]
        [InlineData(10240UL, "10.0 KB")]
        [InlineData(102400UL, "100 KB")]
        [InlineData(1572864UL, "1.50 MB")]
        [InlineData(1610612736UL, "1.50 GB")]
        [InlineData(1099511627776UL, "1.00 TB")]
        public void ByteSizesStepBy1024(ulong size, string expected)
        {
            Assert.Equal(expected, DataSizeToString.GetByteSizeText(size));
        }

        /// <summary>
        /// The 99.96 Gbit case shows that decimals are chosen from the unrounded value: 99.96 is
        /// below 100, so one decimal is kept, and rounding then prints 100.0.
        /// </summary>
        [Theory]
        [InlineData(999UL, "999 bit")]
        [InlineData(1000UL, "1.00 Kbit")]
        [InlineData(1500000UL, "1.50 Mbit")]
        [InlineData(99960000000UL, "100.0 Gbit")]
        [InlineData(250000000000000UL, "250 Tbit")]
        public void BitSizesStepBy1000(ulong size, string expected)
        {
            Assert.Equal(expected, DataSizeToString.GetBitSizeText(size));
        }
    }
}
