/*
 * Runs GalvaNex's database code against real Firebird files made by RalnonoDatabase.Create. It
 * covers asynchronous maintenance with its progress and completion events, error reporting from
 * AsyncDatabaseOperation, clearing the server GUID, time estimates and the PrisaZo tool.
 * NewDatabase and Query are also used by MigrationUtilTests to build and inspect databases.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using FirebirdSql.Data.Services;
using GalvaNex.Database;
using GalvaNex.Properties;
using RalnonoDb;
using Xunit;

namespace Program.Tests
{
    public class GalvaNexTests
    {
        /// <summary>
        /// Each call uses a new folder, so the fixed name RALNONO.FDB never meets a file left by
        /// another test.
        /// </summary>
        internal static string NewDatabase(int dbVersion, params string[] userNames)
        {
            string path = Path.Combine(ProcessRunner.NewFolder(), "RALNONO.FDB");
            RalnonoDatabase.Create(path, dbVersion, userNames);
            return path;
        }

        /// <summary>
        /// Each row comes back as its column values joined by '|', so a row compares with one
        /// string, for example SID, LONGNAME and DOMAINCOL read as "S-1-5-21-…|CORP\root|CORP".
        /// </summary>
        internal static List<string> Query(string path, string sql)
        {
            var rows = new List<string>();
            using (var connection = new FbConnection(DatabaseTools.GetConnectionString(path)))
            {
                connection.Open();
                using (var command = new FbCommand(sql, connection))
                using (FbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(string.Join("|", values));
                    }
                }
            }

            // Clearing the pools drops the pooled connection this query left open, so this process
            // no longer holds the file when the next step uses it.
            FbConnection.ClearAllPools();
            return rows;
        }

        /// <summary>
        /// Blocks until MaintenanceCompleted fires or two minutes pass. Progress messages may
        /// arrive on other threads, hence the lock, and they are kept in arrival order.
        /// </summary>
        private static List<string> RunMaintenance(string path, out bool succeeded)
        {
            var messages = new List<string>();
            var done = new ManualResetEvent(false);
            bool result = false;
            var maintenance = new Maintenance();
            maintenance.MaintenanceProgress += (s, e) => { lock (messages) messages.AddRange(e.Messages); };
            // The result is stored before the event is set, so the read after WaitOne sees it.
            maintenance.MaintenanceCompleted += (s, e) => { result = e.Succeeded; done.Set(); };

            maintenance.StartMaintenanceAsync(path);

            Assert.True(done.WaitOne(120000), "maintenance did not complete");
            succeeded = result;
            return messages;
        }

        [Fact]
        public void MaintenanceRebuildsDatabaseWithLargerPages()
        {
            // Create makes 4096-byte pages, so reading 16384 back below shows that the file really
            // was rebuilt.
            string path = NewDatabase(101, "root");
            bool succeeded;

            List<string> messages = RunMaintenance(path, out succeeded);

            Assert.True(succeeded);
            Assert.Contains(Resources.ValidationCompleted, messages);
            Assert.Contains(Resources.CompressionCompleted, messages);
            Assert.Contains(Resources.RebuildCompleted, messages);
            Assert.DoesNotContain(Resources.MaintenanceAborted, messages);
            // After a successful run the temporary .fbk must be gone, while a .backup copy stays
            // next to the database.
            Assert.False(File.Exists(path + ".fbk"));
            Assert.True(File.Exists(path + ".backup"));
            Assert.Equal(new[] { "root" }, Query(path, "SELECT USERNAME FROM PRINCIPALIDENTITY"));
            Assert.Equal(new[] { "16384" }, Query(path, "SELECT MON$PAGE_SIZE FROM MON$DATABASE"));
        }

        [Fact]
        public void MaintenanceOfMissingFileAborts()
        {
            string path = Path.Combine(ProcessRunner.NewFolder(), "MISSING.FDB");
            bool succeeded;

            List<string> messages = RunMaintenance(path, out succeeded);

            Assert.False(succeeded);
            // A missing file gives exactly these two messages, in this order, and nothing else.
            Assert.Equal(new[] { string.Format(Resources.DatabaseNotFound, path), Resources.MaintenanceAborted }, messages);
        }

        [Fact]
        public void OperationReportsAnyErrorOfItsActionAsCompletionError()
        {
            // The action throws at once to check that its exception reaches the Error of
            // ExecutionCompleted and that IsBusy is reset afterwards.
            var operation = new AsyncDatabaseOperation<FbValidation>(new FbValidation(), () => { throw new IOException("disk error"); });
            var done = new ManualResetEvent(false);
            Exception error = null;
            operation.ExecutionCompleted += (s, e) => { error = e.Error; done.Set(); };

            operation.ExecuteAsync();

            Assert.True(done.WaitOne(10000), "operation did not complete");
            Assert.IsType<IOException>(error);
            Assert.False(operation.IsBusy);
        }

        [Fact]
        public void ClearServerIdBlanksServerGuidFromVersion101()
        {
            // Version 101 is accepted here and 100 is refused in the next test, so the cutoff lies
            // between them.
            string path = NewDatabase(101);

            ModifyDatabase.ClearServerIdAsync(path).Wait();

            Assert.Equal(new[] { "" }, Query(path, "SELECT DBVALUE FROM APPSETTINGS WHERE DBKEY = 'ServerGUID'"));
        }

        [Fact]
        public void ClearServerIdRefusesOlderVersionsAndMissingFiles()
        {
            string path = NewDatabase(100);
            List<string> before = Query(path, "SELECT DBVALUE FROM APPSETTINGS WHERE DBKEY = 'ServerGUID'");

            // Wait wraps a failed task's exception in an AggregateException, so the real cause is
            // checked on InnerException.
            var old = Assert.Throws<AggregateException>(() => ModifyDatabase.ClearServerIdAsync(path).Wait());
            var missing = Assert.Throws<AggregateException>(() => ModifyDatabase.ClearServerIdAsync(path + ".missing").Wait());

            Assert.IsType<NotSupportedException>(old.InnerException);
            // Create stores a fresh GUID, so a non-empty value before and the same value after
            // show that nothing was written.
            Assert.NotEqual("", before[0]);
            Assert.Equal(before, Query(path, "SELECT DBVALUE FROM APPSETTINGS WHERE DBKEY = 'ServerGUID'"));
            Assert.IsType<FileNotFoundException>(missing.InnerException);
        }

        /// <summary>
        /// Results are rounded to tens: 0 bytes gives 0 to 0, 1 GiB gives 0 to 20, 3 GiB gives 10
        /// to 50 and 4 GiB gives 20 to 60.
        /// </summary>
        [Theory]
        [InlineData(0L, 0.0, 0.0)]
        [InlineData(1073741824L, 0.0, 20.0)]
        [InlineData(3221225472L, 10.0, 50.0)]
        [InlineData(4294967296L, 20.0, 60.0)]
        public void EstimateMaintenanceTimeRoundsToTens(long size, double minimum, double maximum)
        {
            Assert.Equal(Tuple.Create(minimum, maximum), DatabaseTools.EstimateMaintenanceTime(size));
        }

        [Fact]
        public void PrisaZoRebuildsDatabase()
        {
            string path = NewDatabase(101, "root");

            // PrisaZo runs the same rebuild from the command line and must exit with 0, print the
            // rebuild message and end with its own completion line.
            ProcessRunner run = ProcessRunner.Run("PrisaZo.exe", null, path);

            Assert.Equal(0, run.ExitCode);
            Assert.Contains(Resources.RebuildCompleted, run.Output);
            Assert.Contains("Maintenance complete!", run.Output);
            Assert.Equal(new[] { "16384" }, Query(path, "SELECT MON$PAGE_SIZE FROM MON$DATABASE"));
        }
    }
}
