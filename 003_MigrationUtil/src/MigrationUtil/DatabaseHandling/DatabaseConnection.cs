using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using GalvaNex.Database;

namespace MigrationUtil.DatabaseHandling
{
    /// <summary>
    /// An embedded connection to a RALNONO database file.
    /// </summary>
    internal class DatabaseConnection : IDisposable
    {
        private readonly FbConnection connection;

        public DatabaseConnection(string databaseFilePath)
        {
            connection = new FbConnection(DatabaseTools.GetConnectionString(databaseFilePath));
            connection.Open();
        }

        /// <summary>
        /// Runs the statement in its own transaction and commits it.
        /// </summary>
        public void ExecuteNonQuery(string commandText)
        {
            using (FbTransaction transaction = connection.BeginTransaction())
            using (var command = new FbCommand(commandText, connection, transaction))
            {
                command.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns the first column of each row, in row order.
        /// </summary>
        public IList<int> ExecuteSelectPrincipalIdsQuery(string commandText)
        {
            var ids = new List<int>();
            using (var command = new FbCommand(commandText, connection))
            using (FbDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    ids.Add(reader.GetInt32(0));
                }
            }

            return ids;
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
