using System;
using System.Data.Common;
using System.IO;

using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;

using log4net;

using Telvonex;

namespace GalvaNex.Database
{
    /// <summary>
    /// Tools to use when editing or updating RALNONO database.
    /// </summary>
    internal class DatabaseTools
    {
        /// <summary>
        /// The Log4Net logger.
        /// </summary>
        private static readonly ILog Log =  LogManager.GetLogger(
            "GalvaNex.Database.DatabaseTools"
        );

        /// <summary>
        /// Calculates the estimate time (minimum and maximum) to do database
        /// maintenance operations.
        /// </summary>
        /// <param name="databaseSize">
        /// Current size of the database file in bytes.
        /// </param>
        /// <returns>
        /// Estimated time (in minutes) to perform database maintenance
        /// operations. The estimate is in the form of estimated minimum and
        /// estimated maximum time.
        /// </returns>
        public static Tuple<double, double> EstimateMaintenanceTime(
            long databaseSize)
        {
            // Example: a 3 GiB database gives 15 minutes minimum, rounded down to 10, and 45
            // minutes maximum, rounded up to 50.
            const double GigabyteInBytes = DataSize.Gigabyte;

            // 5 minutes per gigabyte, rounded down to the nearest ten
            double estimatedMinimum = databaseSize / GigabyteInBytes * 5;
            // Databases under 2 GiB get a minimum of 0, because fewer than 10 minutes round down
            // to zero.
            estimatedMinimum = Math.Floor(estimatedMinimum / 10) * 10;

            // 15 minutes per gigabyte, rounded up to the nearest ten
            double estimatedMaximum = databaseSize / GigabyteInBytes * 15;
            estimatedMaximum = Math.Ceiling(estimatedMaximum / 10) * 10;

            return Tuple.Create(estimatedMinimum, estimatedMaximum);
        }

        /// <summary>
        /// Gets a database connection string.
        /// </summary>
        /// <param name="databaseFileName">
        /// Name of the database file.
        /// </param>
        /// <returns>
        /// An RALNONO GDB DB connection string.
        /// </returns>
        public static string GetConnectionString(string databaseFileName)
        {
            // Embedded server type, so the database file is opened in process and the file name is
            // a local path.
            var ret = new FbConnectionStringBuilder()
            {
                Database = databaseFileName,
                ServerType = FbServerType.Embedded,
                UserID = "SYSDBA",
                Password = "masterkey",
                Charset = "UTF8",
                Dialect = 3
            };

            return ret.ConnectionString;
        }

        /// <summary>
        /// Determines the version of the specified Firebird database in the
        /// form ODS version.ODS minor version.
        /// </summary>
        /// <param name="sourceConnectionString">
        /// The connection string used for accessing the source (local RALNONO GDB
        /// database).
        /// </param>
        /// <returns>
        /// The database version of the Firebird database specified in the
        /// connection string in the form ODS version.ODS minor version.
        /// </returns>
        public static Version GetDatabaseInfoDatabaseInformation(
            string sourceConnectionString)
        {
            var connection = new FbConnection(sourceConnectionString);
            
            try
            {
                Log.InfoFormat(
                    "Opening connection to {0}",
                    connection.Database);
                // The connection is not in a using block; on any exception other than FbException
                // it is left unclosed and the pool is not cleared.
                connection.Open();
                Log.Info("Connection opened");
            }
            catch (FbException e)
            {
                Log.WarnFormat("Could not open database connection: {0}", e);

                connection.Close();

                throw new IOException("Could not open database connection.", e);
            }

            var fbdbInfo = new FbDatabaseInfo(connection);
            LogDatabaseContent(fbdbInfo);

            var odsVersion = new Version(
                fbdbInfo.GetOdsVersion(),
                fbdbInfo.GetOdsMinorVersion());

            // Closing returns the connection to the pool; the pool must then be cleared to release
            // the file.
            connection.Close();
            // Do not leave connection pool active. Otherwise there will be a
            // file system lock on the database even if the connection has been
            // closed.
            ClearConnectionPool(connection);

            return odsVersion;
        }

        /// <summary>
        /// Logs database information.
        /// </summary>
        /// <param name="fbdbInfo">
        /// The database information to log.
        /// </param>
        private static void LogDatabaseContent(FbDatabaseInfo fbdbInfo)
        {
            Log.Info("Database content");
            Log.InfoFormat("  ODS version: {0}.{1}",
                            fbdbInfo.GetOdsVersion(),
                            fbdbInfo.GetOdsMinorVersion());
            Log.InfoFormat("  Firebird Server version: {0}",
                            fbdbInfo.GetServerVersion());
            Log.InfoFormat("  Sweep interval: {0}",
                            fbdbInfo.GetSweepInterval());
            Log.InfoFormat("  Page size: {0}",
                            fbdbInfo.GetPageSize());
            Log.InfoFormat("  Number of pages: {0}",
                            fbdbInfo.GetDatabaseSizeInPages());
            Log.InfoFormat("  Number of active transactions: {0}",
                            fbdbInfo.GetActiveTransactionsCount());
            Log.InfoFormat("  Number of the next transaction: {0}",
                            fbdbInfo.GetNextTransaction());
            Log.InfoFormat("  Purge count: {0}",
                            fbdbInfo.GetPurgeCount());
            Log.InfoFormat("  Number of page reads: {0}",
                            fbdbInfo.GetReads());
            Log.InfoFormat("  Number of page writes: {0}",
                            fbdbInfo.GetWrites());
            Log.InfoFormat("  Backout count: {0}",
                            fbdbInfo.GetBackoutCount());
            Log.InfoFormat("  Expunge count: {0}",
                            fbdbInfo.GetExpungeCount());
        }

        /// <summary>
        /// Closes any remaining connections to the specified database if the
        /// connection pool contains some.
        /// </summary>
        /// <param name="connection">
        /// An object that contains connection information about the database
        /// the pool of which has to be cleared.
        /// </param>
        private static void ClearConnectionPool(FbConnection connection)
        {
            // A leftover pooled connection keeps the database file locked. The provider no
            // longer reports the pooled connection count, so the clearing is not verified.
            FbConnection.ClearPool(connection);
        }
    }
}
