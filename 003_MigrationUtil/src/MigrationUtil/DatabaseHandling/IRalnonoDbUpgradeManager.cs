using MigrationUtil.UserHandling;
using System.Collections.Generic;

namespace MigrationUtil.DatabaseHandling
{
	/// <summary>
	/// Defines the methods used to update the RALNONO db.
	/// </summary>
    internal interface IRalnonoDbUpgradeManager
    {
        /// <summary>
        /// Updates identity and rule rows for each listed user within the given domain.
        /// </summary>
        void UpgradePrincipals(IList<XmlUser> users, string domain);

        void UpgradeAuthorizationRuleDomainColumn(string domain);

        /// <summary>
        /// Merges duplicate administrator identities and sets the administrator's SID.
        /// </summary>
        void UpgradeAdministratorRecords(string domain);
    }
}
