using System;
using System.Data;
using System.Globalization;
using System.IO;

using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;

using Telvonex.Diagnostics;

using log4net;
using System.Threading.Tasks;

namespace GalvaNex.Database
{
    /// <summary>
    /// Implements RALNONO database modification functions.
    /// </summary>
    internal class ModifyDatabase
    {
        /// <summary>
        /// Minimum database version id that uses the ServerId field in the
        /// Appsettings table.
        /// </summary>
        private const int MinimumDatabaseVersionServerId = 101;

        /// <summary>
        /// The Log4Net logger.
        /// </summary>
        private static readonly ILog Log =  LogManager.GetLogger(
            "GalvaNex.Database.ModifyDatabase"
        );

        /// <summary>
        /// Asynchronously clears the ServerId field value from
        /// the Appsettings database.
        /// </summary>
        /// <param name="databaseFileName">
        /// Name of the database file.
        /// </param>
        /// <returns>
        /// The task that represents the asynchronous operation.
        /// </returns>
        public static Task ClearServerIdAsync(string databaseFileName)
        {
            // Runs on a pool thread; exceptions from ClearServerId surface through the returned
            // task, not at this call.
            return Task.Factory.StartNew(
                () => ClearServerId(databaseFileName));
        }

        /// <summary>
        /// Clears the ServerId field value from the Appsettings database.
        /// </summary>
        /// <param name="databaseFileName">
        /// Name of the database file.
        /// </param>
        private static void ClearServerId(string databaseFileName)
        {
            // The existence check follows building the string; a missing file must be reported
            // here, since opening an embedded connection to a missing path fails with a less clear
            // error.
            string connectionString =
                DatabaseTools.GetConnectionString(databaseFileName);

            if (false == File.Exists(databaseFileName))
            {
                throw new FileNotFoundException(
                    "The datbase file can not be found.",
                    databaseFileName);
            }

            using (var connection = new FbConnection(connectionString))
            {
                connection.Open();

                using (FbTransaction transaction = connection.BeginTransaction())
                {
                    // Read within the same transaction as the update, so the version check and the
                    // change see the same data.
                    int dbVersion = GetDBVersion(connection, transaction);

                    // Check that database has valid Server GUID information so
                    // the removal would really do something.
                    if (dbVersion < MinimumDatabaseVersionServerId)
                    {
                        // Thrown before the update, so the transaction is disposed uncommitted and
                        // nothing is changed.
                        throw new NotSupportedException(
                            "The database version is not supported.");
                    }

                    // Sets the value to an empty string rather than deleting the row; when no
                    // ServerGUID row exists the update changes nothing and still commits.
                    string commandText =
                        "UPDATE APPSETTINGS SET DBVALUE = ''" +
                        " WHERE DBKEY = 'ServerGUID'";

                    using (FbCommand command = new FbCommand(
                               commandText,
                               connection,
                               transaction))
                    {
                        command.ExecuteNonQuery();
                    }

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Gets RALNONO GDB DB version.
        /// </summary>
        /// <param name="connection">
        /// A connection to the database.
        /// </param>
        /// <param name="transaction">
        /// A transaction in the database.
        /// </param>
        /// <returns>
        /// RALNONO GDB DB version.
        /// </returns>
        /// <remarks>
        /// Tested with RALNONO GDB DB that do not have any other transactions
        /// currently writing to the database file.
        /// </remarks>
        private static int GetDBVersion(
            FbConnection connection,
            FbTransaction transaction)
        {
            const string dbVersionCommandText =
                "SELECT DBVALUE FROM APPSETTINGS WHERE DBKEY = 'DBVersion'";

            using (FbCommand command = new FbCommand(
                       dbVersionCommandText,
                       connection,
                       transaction))
            {
                using (FbDataReader reader = command.ExecuteReader())
                {
                    // Only the first row is used; a value that is not an integer makes Int32.Parse
                    // throw FormatException.
                    while (reader.Read())
                    {
                        string dbVersion = reader.GetString(0);
                        return Int32.Parse(
                            dbVersion,
                            CultureInfo.InvariantCulture);
                    }
                }

                // Reached when no DBVersion row exists.
                throw new InvalidOperationException(
                    "Database does not contain valid DBVersion information.");
            }
        }
    }
}
