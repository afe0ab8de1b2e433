/*
 * Answers the IHandleUsers lookups from the local accounts of this machine through
 * System.DirectoryServices.AccountManagement. Each call opens its own machine PrincipalContext, so
 * no state is kept between calls.
 */
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;

namespace MigrationUtil.UserHandling
{
    /// <summary>
    /// Answers from the local accounts of this machine.
    /// </summary>
    internal class HandleUsers : IHandleUsers
    {
        public string GetSid(string userName)
        {
            using (var context = new PrincipalContext(ContextType.Machine))
            using (UserPrincipal user = UserPrincipal.FindByIdentity(context, userName))
            {
                // A name the machine does not know gives null rather than an exception, which is
                // what the interface promises its callers.
                return user == null ? null : user.Sid.Value;
            }
        }

        public IEnumerable<WindowsUser> ListUsers()
        {
            using (var context = new PrincipalContext(ContextType.Machine))
            using (var searcher = new PrincipalSearcher(new UserPrincipal(context)))
            using (PrincipalSearchResult<Principal> users = searcher.FindAll())
            {
                // ToList runs the search while the searcher and context are still open; a lazy
                // sequence would only be enumerated after the using blocks had disposed them.
                return users.Select(user => new WindowsUser { Name = user.Name }).ToList();
            }
        }
    }
}
