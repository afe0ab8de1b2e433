/*
 * Size constants: bit units step by 1000 and byte units by 1024, so Megabit is 1,000,000 while
 * Megabyte is 1,048,576.
 */
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591

namespace Telvonex
{
	public static class DataSize
	{
		public const long Kilobit = 1000L;
		public const long Megabit = Kilobit * Kilobit;
		public const long Gigabit = Kilobit * Kilobit * Kilobit;
		public const long Terabit = Kilobit * Kilobit * Kilobit * Kilobit;

		public const long Kilobyte = 1024L;
		public const long Megabyte = Kilobyte * Kilobyte;
		public const long Gigabyte = Kilobyte * Kilobyte * Kilobyte;
		/// <summary>
		/// Terabyte is 1,099,511,627,776, well within the range of long.
		/// </summary>
		public const long Terabyte = Kilobyte * Kilobyte * Kilobyte * Kilobyte;
	}
}
