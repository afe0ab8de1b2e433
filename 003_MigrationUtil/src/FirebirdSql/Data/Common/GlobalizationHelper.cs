using System.Globalization;

namespace FirebirdSql.Data.Common
{
	/// <summary>
	/// This class it is used to assist in methods related with
	/// character sets that need globalization support.
	/// </summary>
	internal class GlobalizationHelper
	{
		/// <summary>
		/// Returns true when the strings match ignoring case, kana type and width under the current
		/// culture, so results can differ between machines.
		/// </summary>
		public static bool CultureAwareCompare(string strA, string strB)
		{
			if (CultureInfo.CurrentCulture.CompareInfo.Compare(
				strA,
				strB,
				CompareOptions.IgnoreCase |
				CompareOptions.IgnoreKanaType |
				CompareOptions.IgnoreWidth) != 0)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The private constructor prevents instances; only the static member is meant to be used.
		/// </summary>
		private GlobalizationHelper()
		{
		}
	}
}
