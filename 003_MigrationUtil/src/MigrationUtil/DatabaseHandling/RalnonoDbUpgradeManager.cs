/*
 * Rewrites identity data in the RALNONO.FDB database so that principal identities and
 * authorization rules carry a SID and domain obtained through IHandleUsers. Each public method
 * rebuilds the file path from the folder given to the constructor and throws
 * InvalidOperationException when the file is missing. It then runs formatted SQL statements
 * through DatabaseConnection, opening a fresh connection for each phase. Text values pass through
 * EscapeSqlLiteral before they are placed in quoted literals, while integer ids are formatted
 * directly.
 */
using MigrationUtil.UserHandling;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace MigrationUtil.DatabaseHandling
{
	/// <summary>
	/// Supplies the methods to update the RALNONO DB.
	/// </summary>
    internal class RalnonoDbUpgradeManager : IRalnonoDbUpgradeManager
    {
        private const string DatabaseName = "RALNONO.FDB";
        /// <summary>
        /// Placeholders: {0} is the SID, {1} the domain-qualified account name, {2} the domain, and
        /// {3} the user name that selects the rows to change.
        /// </summary>
        private const string UpgradePrincipalIdentityCommand = "UPDATE PRINCIPALIDENTITY SET SID = '{0}', LONGNAME = '{1}', DOMAINCOL = '{2}' WHERE USERNAME = '{3}'";
        private const string DeleteFromPrincipalIdentityCommand = "DELETE FROM PRINCIPALIDENTITY WHERE PRINCIPAL_IDENTITY_ID = {0}";
        /// <summary>
        /// Moves view-frame ownership from a duplicate identity ({1}) to the kept one ({0}); it
        /// must run before the matching delete.
        /// </summary>
        private const string UpdateOwnerPrincipalIdentityCommand = "UPDATE VIEW_VIEWFRAME SET OWNER_PRINCIPAL_IDENTITY_ID = {0} WHERE OWNER_PRINCIPAL_IDENTITY_ID = {1}";
        private const string UpgradeAuthorizationRuleCommand = "UPDATE AUTHORIZATIONRULE SET SID = '{0}', DOMAINCOL = '{1}' WHERE NAME = '{2}'";
        /// <summary>
        /// Touches only rows whose DOMAINCOL already has a value, so rules without a domain stay
        /// null.
        /// </summary>
        private const string UpgradeDomainColumnCommand = "UPDATE AUTHORIZATIONRULE SET DOMAINCOL = '{0}' WHERE DOMAINCOL IS NOT NULL";
        private const string UpgradeAdministratorAuthorizationRuleCommand = "UPDATE AUTHORIZATIONRULE SET SID = '{0}' WHERE NAME = '{1}'";

        private readonly IHandleUsers handleUsers;
        private readonly string databaseFolderPath;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="RalnonoDbUpgradeManager"/> class.
        /// </summary>
        /// <param name="handleUsers">The user manager to use.</param>
        /// <param name="databaseFolderPath">The path to the folder holding the RALNONO.FDB file.</param>
        public RalnonoDbUpgradeManager(IHandleUsers handleUsers, string databaseFolderPath)
        {
            this.handleUsers = handleUsers;

            if (databaseFolderPath == null)
            {
                throw new ArgumentNullException("databaseFolderPath");
            }
            
            this.databaseFolderPath = databaseFolderPath;
        }

        /// <summary>
        /// Upgrades the principal identity records and authorization rules.
        /// </summary>
        /// <param name="users">A collection of users to upgrade.</param>
        /// <param name="domain">The domain of the users.</param>
        public void UpgradePrincipals(IList<XmlUser> users, string domain)
        {
            // Upgrade Principals
            string databaseFilePath = Path.Combine(this.databaseFolderPath, DatabaseName);
            
			// Checked before any connection is opened, so a wrong folder is reported and nothing
			// is changed.
			if (!File.Exists(databaseFilePath))
            {
                Console.Error.WriteLine("Database file not found: {0}.", databaseFilePath);
                throw new InvalidOperationException("Database file not found");
            }

			Console.WriteLine("Update principal identities.");
			using (var db = new DatabaseConnection(databaseFilePath))
			{
				foreach (XmlUser user in users)
				{
					string userSid = this.handleUsers.GetSid(user.UserName);
					string accountName = domain + "\\" + user.UserName;
					string updateCommand = string.Format(CultureInfo.InvariantCulture, UpgradePrincipalIdentityCommand, EscapeSqlLiteral(userSid), EscapeSqlLiteral(accountName), EscapeSqlLiteral(domain), EscapeSqlLiteral(user.UserName));

					db.ExecuteNonQuery(updateCommand);
				}
			}

			Console.WriteLine("Update authorization rules.");
			// A second connection matches authorization rules by NAME against the same user names,
			// and the SID is looked up again for each user.
			using (var db = new DatabaseConnection(databaseFilePath))
			{
				foreach (XmlUser user in users)
				{
					string updateCommand = string.Format(CultureInfo.InvariantCulture, UpgradeAuthorizationRuleCommand, EscapeSqlLiteral(this.handleUsers.GetSid(user.UserName)), EscapeSqlLiteral(domain), EscapeSqlLiteral(user.UserName));

					db.ExecuteNonQuery(updateCommand);
				}
			}
        }

        /// <summary>
        /// Upgrades the authorization rules.
        /// </summary>
        /// <param name="domain">The domain of the users.</param>
        public void UpgradeAuthorizationRuleDomainColumn(string domain)
        {
            // Upgrade DomainCol column in AuthorizationRule table
            string databaseFilePath = Path.Combine(this.databaseFolderPath, DatabaseName);

			if (!File.Exists(databaseFilePath))
			{
				Console.Error.WriteLine("Database file not found: {0}.", databaseFilePath);
				throw new InvalidOperationException("Database file not found");
			}

            Console.WriteLine("Update domain in authorization rules: {0}", domain);

            using (var db = new DatabaseConnection(databaseFilePath))
            {
                // Every rule that already has a domain gets the entered one, even an empty string.
                var updateCommand = string.Format(CultureInfo.InvariantCulture, UpgradeDomainColumnCommand, EscapeSqlLiteral(domain));

                db.ExecuteNonQuery(updateCommand);
            }
        }

        /// <summary>
        /// Upgrades the Administrator records.
        /// </summary>
        /// <param name="domain">The domain of the users.</param>
        public void UpgradeAdministratorRecords(string domain)
        {
			string databaseFilePath = Path.Combine(this.databaseFolderPath, DatabaseName);

			if (!File.Exists(databaseFilePath))
			{
				Console.Error.WriteLine("Database file not found: {0}.", databaseFilePath);
				throw new InvalidOperationException("Database file not found");
			}

			Console.WriteLine("Update administrator authorization rule.");

			// The == comparison is ordinal and case-sensitive, so only an account named exactly
			// Administrator triggers the work below; otherwise the method returns after the file
			// check with no changes.
			WindowsUser administratorUser = this.handleUsers.ListUsers().FirstOrDefault(u => u.Name == "Administrator");

			// Remove duplicate Administrator identities that may be created in the service
			if (administratorUser != null)
			{
				string query = "SELECT PRINCIPAL_IDENTITY_ID FROM PRINCIPALIDENTITY WHERE USERNAME = 'Administrator' ORDER BY PRINCIPAL_IDENTITY_ID asc";
				IList<int> queryResult;
				// The id list is read and this connection closed before any row is changed.
				using (var db = new DatabaseConnection(databaseFilePath))
				{
					queryResult = db.ExecuteSelectPrincipalIdsQuery(query);
				}

				// Ascending order makes the first id the lowest. Example: ids 4, 9 and 12 keep 4,
				// frames owned by 9 and 12 move to 4, and then rows 9 and 12 are deleted; with
				// zero or one row nothing is removed.
				if (queryResult != null && queryResult.Count > 1)
				{
					int keepId = queryResult[0];
					queryResult.RemoveAt(0);

					using (var db = new DatabaseConnection(databaseFilePath))
					{
						foreach (int id in queryResult)
						{
							// All owner references are repointed in this first pass, so no view
							// frame still refers to an identity deleted in the second pass.
							query = string.Format(CultureInfo.InvariantCulture, UpdateOwnerPrincipalIdentityCommand, keepId, id);
							db.ExecuteNonQuery(query);
						}

						foreach (int id in queryResult)
						{
							query = string.Format(CultureInfo.InvariantCulture, DeleteFromPrincipalIdentityCommand, id);
							db.ExecuteNonQuery(query);
						}
					}
				}

				// The remaining Administrator identity is then updated like other users, with the
				// domain-qualified name.
				string adminSid = this.handleUsers.GetSid(administratorUser.Name);

				using (var db = new DatabaseConnection(databaseFilePath))
				{
					string accountName = domain + "\\" + administratorUser.Name;
					query = string.Format(CultureInfo.InvariantCulture, UpgradePrincipalIdentityCommand, EscapeSqlLiteral(adminSid), EscapeSqlLiteral(accountName), EscapeSqlLiteral(domain), EscapeSqlLiteral(administratorUser.Name));

					db.ExecuteNonQuery(query);
				}

				using (var db = new DatabaseConnection(databaseFilePath))
				{
					// The administrator's authorization rule gets only the SID; its DOMAINCOL is
					// not changed here.
					query = string.Format(CultureInfo.InvariantCulture, UpgradeAdministratorAuthorizationRuleCommand, EscapeSqlLiteral(adminSid), EscapeSqlLiteral(administratorUser.Name));

					db.ExecuteNonQuery(query);
				}
			}
        }

        /// <summary>
        /// Doubles single quotes so that the value can be placed inside an SQL string literal.
        /// </summary>
        /// <param name="value">The value to escape.</param>
        /// <returns>The escaped value, or null if the value is null.</returns>
        private static string EscapeSqlLiteral(string value)
        {
            // Example: it's becomes it''s. A null value stays null, which string.Format writes as
            // an empty string inside the quotes.
            return value == null ? null : value.Replace("'", "''");
        }
   }
}
