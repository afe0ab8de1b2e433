/*
 * Deletes and moves files with logging: TryDeleteFile retries File.Delete a bounded number of
 * times, sleeping after each IOException, and CreateBackupFile replaces any existing backup by
 * deleting it and then moving the source into its place.
 */
using System;
using System.Threading;
using System.IO;
using log4net;
using System.Globalization;

namespace GalvaNex.IO
{
    class FileUtils
    {
        private static readonly ILog Log = LogManager.GetLogger("GalvaNex.IO.FileUtils");

        public static bool TryDeleteFile(string filePath, int attempts, TimeSpan delay)
        {
            bool deleted = false;

            // With attempts of zero or less the loop never runs and false is returned; with 3
            // attempts and a lasting IOException it sleeps three times, including after the last
            // failure; other exception types are not caught and propagate.
            for (int attempt = 0; attempt < attempts; attempt++)
            {
                try
                {
                    File.Delete(filePath);
                    deleted = true;
                }
                catch (IOException ex)
                {
                    Log.WarnFormat("Could not deleted file \"{0}\": {1}", filePath, ex);
                    Thread.Sleep(delay);
                    continue;
                }

                break;
            }

            if (deleted)
            {
                Log.InfoFormat("\"{0}\" deleted", filePath);
            }
            else
            {
                Log.InfoFormat("\"{0}\" could not be deleted", filePath);
            }                        
                       
            return deleted;
        }


        /// <summary>
        /// Creates a backup of the database.
        /// </summary>
        public static void CreateBackupFile(string sourceFileName, string backupFileName)
        {
            if (File.Exists(backupFileName))
            {
                Log.InfoFormat("Deleting old backup file \"{0}\"", backupFileName);
                // The old backup must go first because File.Move throws when the destination
                // already exists.
                File.Delete(backupFileName);
            }

            string message = string.Format(CultureInfo.InvariantCulture, "Creating backup file \"{0}\".", backupFileName);

            Log.Info(message);
            Log.InfoFormat("Moving \"{0}\" to \"{1}\"", sourceFileName, backupFileName);
            File.Move(sourceFileName, backupFileName);
        }
    }
}
