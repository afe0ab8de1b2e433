using System.Collections.Generic;

namespace MigrationUtil.UserHandling
{
    /// <summary>
    /// Looks up the accounts of this machine.
    /// </summary>
    internal interface IHandleUsers
    {
        /// <summary>
        /// Gets the SID string of the named account, or null when the machine has no such account.
        /// </summary>
        string GetSid(string userName);

        /// <summary>
        /// Lists the machine's local user accounts.
        /// </summary>
        IEnumerable<WindowsUser> ListUsers();
    }
}
