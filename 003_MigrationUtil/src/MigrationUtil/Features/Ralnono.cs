/*
 * Drives the interactive user upgrade. It reads a domain from the console and applies it to
 * existing authorization rule domains, then reads an export file path, loads users with
 * Xml.ExtractXmlUsers, and upgrades principals followed by the administrator records.
 */
using MigrationUtil.DatabaseHandling;
using MigrationUtil.UserHandling;
using System;
using System.Collections.Generic;

namespace MigrationUtil.Features
{
	/// <summary>
	/// Provides methods to upgrade RALNONO.
	/// </summary>
    internal static class Ralnono
    {
        /// <summary>
        /// Upgrades RALNONO's management DB users.
        /// </summary>
        /// <param name="handleUsers">The user handling instance to use.</param>
        /// <param name="ralnonoDbFolderPath">The path to the RALNONO.FDB folder.</param>
        public static void UpgradeUsers(IHandleUsers handleUsers, string ralnonoDbFolderPath)
        {
            Console.WriteLine();

            IRalnonoDbUpgradeManager databaseManager = new RalnonoDbUpgradeManager(handleUsers, ralnonoDbFolderPath);
            
            Console.WriteLine("Please enter the domain that users and groups are in. Leave this blank for local.");
            string domain = Console.ReadLine();

            // Runs before the file path is asked for, so the domain update takes effect even when
            // no path is given.
            databaseManager.UpgradeAuthorizationRuleDomainColumn(domain);

            Console.WriteLine("Please enter the path of the export file containing users and groups.");
            string filePath = Console.ReadLine();

            // A blank path skips both the principal and the administrator upgrades, and only the
            // message is printed.
            if (string.IsNullOrEmpty(filePath))
            {
                Console.WriteLine();
                Console.WriteLine("You didn't enter the file path.");
            }
            else
            {
                List<XmlUser> users = Xml.ExtractXmlUsers(filePath);
                databaseManager.UpgradePrincipals(users, domain);

                 // Runs after the principal updates, so duplicate Administrator identities are
                 // merged and then given the SID and domain.
                 databaseManager.UpgradeAdministratorRecords(domain);
            }
        }
    }
}
