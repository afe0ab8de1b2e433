/*
 * Copies the one file named on the command line to the root of the boot drive. The boot drive is
 * the fixed NTFS drive whose boot\grub folder holds menu.lst, menu.lst.bootlinux,
 * menu.lst.bootwindows and BOOTFOLDER. Main checks the argument and the source file, asks
 * LocateGrubFolder for that folder, cuts the returned path down to its drive root, then copies
 * with overwrite. Each checked failure writes a message and exits with code 2; success exits with
 * 0.
 */
using System;
using System.IO;
using System.Linq;
using System.Globalization;

namespace FirmwareXmlCopier
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("FirmwareXmlCopier start");
            // Only exactly one argument is accepted; none or several prints usage and exits with
            // code 2.
            if (args.Length != 1)
            {
                Usage();
                Environment.Exit(2);
            }

            string filePath = args[0];

            if (!File.Exists(filePath))
            {
                DisplayErrorMessage(string.Format(CultureInfo.InvariantCulture, "The file {0} could not be found.", filePath));

                Environment.Exit(2);
            }

            string boot = null;

            try
            {
                // No matching drive gives null rather than an exception, so the null check below
                // handles that case; this catch covers InvalidOperationException only.
                boot = LocateGrubFolder();
                if (Path.IsPathRooted(boot))
                {
                    // For example "C:\boot\grub" becomes "C:\", so the file lands at the drive
                    // root and not inside grub.
                    boot = Path.GetPathRoot(boot);
                }
                Console.WriteLine("After rooting: " + boot);
            }
            catch (InvalidOperationException)
            {
                DisplayErrorMessage("Could not locate the boot drive. No copying was performed.");
                Environment.Exit(2);
            }

            // Reached when no drive matched, since Path.IsPathRooted returns false for null and
            // boot stays null.
            if (boot == null)
            {
                DisplayErrorMessage("Aborting since drive not found");
                Console.WriteLine("Aborting since drive not found");
                Environment.Exit(2);
            }

            string fileName = Path.GetFileName(filePath);

            // GetFileName yields an empty string when the path ends in a directory separator,
            // which would leave nothing to name the copy.
            if( String.IsNullOrEmpty (fileName))
            {
                Console.WriteLine("Aborting since file name was not found" +  filePath);
                Environment.Exit(2);
            }

            string destinationName = Path.Combine(boot, fileName);

             Console.WriteLine("copying " +  filePath + " -> " + destinationName);
            try
            {
                // Passing true replaces any file of the same name already at the drive root.
                File.Copy(filePath, destinationName, true);
            }
            catch (Exception ex)
            {
                Console.WriteLine ("Failed copying " + ex.Message);
                Environment.Exit(2);
            }

         Console.WriteLine("copied " +  filePath + " -> " + destinationName);
         Environment.Exit(0);
        }
        private static void DisplayErrorMessage(string errorMessage)
        {
            Console.Error.WriteLine("Error: " + errorMessage);
        }

        private static void Usage()
        {
            Console.Out.WriteLine("Usage: fwxmlcp file");
            Console.Out.WriteLine("Copies the given file to the root of the boot drive.");
        }

        private static string LocateGrubFolder()
        {
            // The filters run lazily, drive by drive, inside the foreach, and IsReady is tested
            // before DriveFormat so the format is only read from ready drives.
            var fixedDrives = DriveInfo.GetDrives().
                                        Where(drive => (drive.DriveType == DriveType.Fixed)).
                                        Where(drive => (drive.IsReady)).
                                        Where(drive => (drive.DriveFormat == "NTFS"));

            string searchedDrives = String.Empty;
            foreach (var fixedDrive in fixedDrives)
            {
                // Collects the searched drive names so the failure message below can list them.
                searchedDrives += "  " + fixedDrive.Name;
                string dir = Path.Combine(Path.Combine(fixedDrive.Name, "boot"), "grub");
                string menuLstPath = Path.Combine(dir, "menu.lst");
                string bootLinuxPath = Path.Combine(dir, "menu.lst.bootlinux");
                string bootWindowsPath = Path.Combine(dir, "menu.lst.bootwindows");
                string bootFolderPath = Path.Combine(dir, "BOOTFOLDER");
                bool menuLstExists = File.Exists(menuLstPath);
                bool menuLstBootLinuxExists = File.Exists(bootLinuxPath);
                bool menuLstBootWindowsExists = File.Exists(bootWindowsPath);
                bool bootFolderExists = File.Exists(bootFolderPath);
                // All four files must exist; the first drive in enumeration order that has them is
                // chosen.
                if (menuLstExists && menuLstBootLinuxExists && menuLstBootWindowsExists && bootFolderExists)
                {
                    Console.WriteLine ("Found boot partition:" +  fixedDrive.Name);
                    return dir;
                }
            }
            Console.WriteLine ("Could not find the boot drive!");
            Console.WriteLine ("Searched drives: " +  searchedDrives);
            return null;
        }
    }
}
