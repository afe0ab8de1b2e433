using System;
using MigrationUtil.Features;
using MigrationUtil.UserHandling;

namespace MigrationUtil
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Anything but exactly one argument prints usage and exits without touching a database.
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: MigrationUtil.exe <folder holding RALNONO.FDB>");
                return;
            }

            Ralnono.UpgradeUsers(new HandleUsers(), args[0]);
        }
    }
}
