/*
 * Tests MigrationUtil in two ways. One runs it as a process with its answers fed on standard
 * input, the other drives RalnonoDbUpgradeManager directly with FakeUsers. Databases from
 * NewDatabase give user n the SID S-1-5-21-1-1-1-(1000+n) and the machine name as domain, so any
 * changed value shows what the upgrade rewrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MigrationUtil.DatabaseHandling;
using MigrationUtil.UserHandling;
using Xunit;

namespace Program.Tests
{
    public class MigrationUtilTests
    {
        /// <summary>
        /// The group names root and daemon in its Name and Member elements must not be read as
        /// users. The user o'brien puts a quote into the names that get written.
        /// </summary>
        private const string Export = "<Export><User><UserName>root</UserName></User><Group><Name>root</Name><Member>daemon</Member></Group><User><UserName>o'brien</UserName></User></Export>";

        private class FakeUsers : IHandleUsers
        {
            public string GetSid(string userName)
            {
                // The SID depends only on the name's length, so expected values can be worked out:
                // "Administrator" has 13 characters, giving S-1-5-21-9-9-9-13, and "o'brien" has
                // 7.
                return "S-1-5-21-9-9-9-" + userName.Length;
            }

            public IEnumerable<WindowsUser> ListUsers()
            {
                return new[] { new WindowsUser { Name = "root" }, new WindowsUser { Name = "Administrator" } };
            }
        }

        private static string WriteExport(string folder)
        {
            string path = Path.Combine(folder, "export.xml");
            File.WriteAllText(path, Export);
            return path;
        }

        [Fact]
        public void UpgradeWritesMachineSidsAndDomain()
        {
            string database = GalvaNexTests.NewDatabase(101, "root", "daemon");
            string folder = Path.GetDirectoryName(database);
            List<string> daemonRule = GalvaNexTests.Query(database, "SELECT SID FROM AUTHORIZATIONRULE WHERE NAME = 'daemon'");

            // Standard input answers two prompts in turn, the domain CORP and then the export
            // path. The argument is the folder holding RALNONO.FDB.
            ProcessRunner run = ProcessRunner.Run("MigrationUtil.exe", "CORP\n" + WriteExport(folder) + "\n", folder);

            Assert.Equal(0, run.ExitCode);
            // The expected SID comes from this machine's real account lookup, the same source the
            // process uses.
            string rootSid = new HandleUsers().GetSid("root");
            Assert.StartsWith("S-1-5-21-", rootSid);
            Assert.Equal(new[] { rootSid + "|CORP\\root|CORP" }, GalvaNexTests.Query(database, "SELECT SID, LONGNAME, DOMAINCOL FROM PRINCIPALIDENTITY WHERE USERNAME = 'root'"));
            // ORDER BY NAME DESC puts root before daemon. Daemon is not in the export, so its rule
            // keeps the SID Create wrote and only its domain changes.
            Assert.Equal(new[] { rootSid + "|CORP", daemonRule[0] + "|CORP" }, GalvaNexTests.Query(database, "SELECT SID, DOMAINCOL FROM AUTHORIZATIONRULE ORDER BY NAME DESC"));
        }

        [Fact]
        public void EmptyExportPathOnlyChangesDomain()
        {
            string database = GalvaNexTests.NewDatabase(101, "root");
            List<string> before = GalvaNexTests.Query(database, "SELECT SID, LONGNAME, DOMAINCOL FROM PRINCIPALIDENTITY");

            // An empty second line leaves the export path blank. The program says so and leaves
            // PRINCIPALIDENTITY as it was, but it still sets the domain of the authorization
            // rules.
            ProcessRunner run = ProcessRunner.Run("MigrationUtil.exe", "CORP\n\n", Path.GetDirectoryName(database));

            Assert.Contains("You didn't enter the file path.", run.Output);
            Assert.Equal(before, GalvaNexTests.Query(database, "SELECT SID, LONGNAME, DOMAINCOL FROM PRINCIPALIDENTITY"));
            Assert.Equal(new[] { "CORP" }, GalvaNexTests.Query(database, "SELECT DOMAINCOL FROM AUTHORIZATIONRULE"));
        }

        [Fact]
        public void DuplicateAdministratorsAreMerged()
        {
            // Administrator gets ids 1 and 3 and root gets 2. After the merge only id 1 remains,
            // and the view frame id 3 owned now points to 1, so the owners read 1, 1, 2.
            string database = GalvaNexTests.NewDatabase(101, "Administrator", "root", "Administrator");
            var manager = new RalnonoDbUpgradeManager(new FakeUsers(), Path.GetDirectoryName(database));

            manager.UpgradeAdministratorRecords("CORP");

            Assert.Equal(new[] { "1|S-1-5-21-9-9-9-13|CORP\\Administrator" }, GalvaNexTests.Query(database, "SELECT PRINCIPAL_IDENTITY_ID, SID, LONGNAME FROM PRINCIPALIDENTITY WHERE USERNAME = 'Administrator'"));
            Assert.Equal(new[] { "1", "1", "2" }, GalvaNexTests.Query(database, "SELECT OWNER_PRINCIPAL_IDENTITY_ID FROM VIEW_VIEWFRAME ORDER BY 1"));
            // Both Administrator rules get the same new SID, so DISTINCT leaves one value.
            Assert.Equal(new[] { "S-1-5-21-9-9-9-13" }, GalvaNexTests.Query(database, "SELECT DISTINCT SID FROM AUTHORIZATIONRULE WHERE NAME = 'Administrator'"));
        }

        [Fact]
        public void UserNameWithApostropheIsWritten()
        {
            string database = GalvaNexTests.NewDatabase(101, "o'brien");
            var manager = new RalnonoDbUpgradeManager(new FakeUsers(), Path.GetDirectoryName(database));

            // A quote in the domain as well as in the user name must be stored as typed. LONGNAME
            // is the domain, a backslash and the user name.
            manager.UpgradePrincipals(Xml.ExtractXmlUsers(WriteExport(Path.GetDirectoryName(database))), "CO'RP");

            Assert.Equal(new[] { "S-1-5-21-9-9-9-7|CO'RP\\o'brien|CO'RP" }, GalvaNexTests.Query(database, "SELECT SID, LONGNAME, DOMAINCOL FROM PRINCIPALIDENTITY"));
        }

        [Fact]
        public void FolderWithoutDatabaseIsRefused()
        {
            string folder = ProcessRunner.NewFolder();
            var manager = new RalnonoDbUpgradeManager(new FakeUsers(), folder);

            // Without RALNONO.FDB both calls throw InvalidOperationException, and the folder
            // staying empty shows that no database file was created.
            Assert.Throws<InvalidOperationException>(() => manager.UpgradeAuthorizationRuleDomainColumn("CORP"));
            Assert.Throws<InvalidOperationException>(() => manager.UpgradePrincipals(new List<XmlUser>(), "CORP"));
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public void ExportFileUsersAreTakenInOrderAndGroupsPassedOver()
        {
            List<XmlUser> users = Xml.ExtractXmlUsers(WriteExport(ProcessRunner.NewFolder()));

            Assert.Equal(new[] { "root", "o'brien" }, users.Select(user => user.UserName));
        }
    }
}
