// Stand-in for the camera station server's RALNONO database, which is not part of Program:
// creates a RALNONO.FDB holding only the tables and columns that GalvaNex, PrisaZo and
// MigrationUtil read and write.
using System;
using System.Globalization;
using System.IO;
using FirebirdSql.Data.FirebirdClient;
using GalvaNex.Database;

namespace RalnonoDb
{
    public static class RalnonoDatabase
    {
        private static readonly string[] Schema =
        {
            "CREATE TABLE APPSETTINGS (DBKEY VARCHAR(100) NOT NULL PRIMARY KEY, DBVALUE VARCHAR(1000))",
            "CREATE TABLE PRINCIPALIDENTITY (PRINCIPAL_IDENTITY_ID INTEGER NOT NULL PRIMARY KEY, USERNAME VARCHAR(256), SID VARCHAR(256), LONGNAME VARCHAR(512), DOMAINCOL VARCHAR(256))",
            "CREATE TABLE AUTHORIZATIONRULE (NAME VARCHAR(256), SID VARCHAR(256), DOMAINCOL VARCHAR(256))",
            "CREATE TABLE VIEW_VIEWFRAME (OWNER_PRINCIPAL_IDENTITY_ID INTEGER)",
        };

        public static int Main(string[] args)
        {
            int dbVersion;
            if (args.Length < 2 || !int.TryParse(args[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out dbVersion))
            {
                Console.WriteLine("Usage: RalnonoDb.exe <database file> <DBVersion> [user name ...]");
                return 2;
            }

            string[] userNames = new string[args.Length - 2];
            Array.Copy(args, 2, userNames, 0, userNames.Length);
            Create(args[0], dbVersion, userNames);
            Console.WriteLine("Created {0}", args[0]);
            return 0;
        }

        /// <summary>
        /// Creates the database; each user name gets an identity, an authorization rule and a
        /// view frame owned by that identity, with the old SID and the machine as its domain.
        /// </summary>
        public static void Create(string path, int dbVersion, params string[] userNames)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            string connectionString = DatabaseTools.GetConnectionString(path);
            FbConnection.CreateDatabase(connectionString, 4096, true, true);
            using (var connection = new FbConnection(connectionString))
            {
                connection.Open();
                foreach (string statement in Schema)
                {
                    Execute(connection, statement);
                }

                Execute(connection, "INSERT INTO APPSETTINGS (DBKEY, DBVALUE) VALUES (@key, @value)", "DBVersion", dbVersion.ToString(CultureInfo.InvariantCulture));
                Execute(connection, "INSERT INTO APPSETTINGS (DBKEY, DBVALUE) VALUES (@key, @value)", "ServerGUID", Guid.NewGuid().ToString());
                for (int id = 1; id <= userNames.Length; id++)
                {
                    string name = userNames[id - 1];
                    string oldSid = "S-1-5-21-1-1-1-" + (1000 + id).ToString(CultureInfo.InvariantCulture);
                    Execute(connection, "INSERT INTO PRINCIPALIDENTITY (PRINCIPAL_IDENTITY_ID, USERNAME, SID, LONGNAME, DOMAINCOL) VALUES (@id, @name, @sid, @longName, @domain)", id, name, oldSid, name, Environment.MachineName);
                    Execute(connection, "INSERT INTO AUTHORIZATIONRULE (NAME, SID, DOMAINCOL) VALUES (@name, @sid, @domain)", name, oldSid, Environment.MachineName);
                    Execute(connection, "INSERT INTO VIEW_VIEWFRAME (OWNER_PRINCIPAL_IDENTITY_ID) VALUES (@id)", id);
                }
            }

            FbConnection.ClearAllPools();
        }

        private static void Execute(FbConnection connection, string sql, params object[] values)
        {
            using (var command = new FbCommand(sql, connection))
            {
                int index = 0;
                foreach (string name in sql.Split(' ', ',', '(', ')'))
                {
                    if (name.StartsWith("@", StringComparison.Ordinal))
                    {
                        command.Parameters.AddWithValue(name, values[index++]);
                    }
                }

                command.ExecuteNonQuery();
            }
        }
    }
}
