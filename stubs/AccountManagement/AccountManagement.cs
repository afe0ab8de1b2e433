// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have. It holds only
// the members MigrationUtil calls, declared on the same classes as in the real assembly, and answers
// from this machine's local accounts in /etc/passwd; an account's SID is computed from its uid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine = 0,
        Domain = 1,
        ApplicationDirectory = 2,
    }

    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType)
        {
            if (contextType != ContextType.Machine)
            {
                throw new NotSupportedException("Only the machine's own accounts are available.");
            }
        }

        internal IEnumerable<UserPrincipal> ReadAccounts()
        {
            foreach (string line in File.ReadAllLines("/etc/passwd"))
            {
                string[] fields = line.Split(':');
                if (fields.Length > 2)
                {
                    yield return new UserPrincipal(this)
                    {
                        Name = fields[0],
                        Sid = new SecurityIdentifier("S-1-5-21-0-0-0-" + long.Parse(fields[2], CultureInfo.InvariantCulture)),
                    };
                }
            }
        }

        public void Dispose()
        {
        }
    }

    public abstract class Principal : IDisposable
    {
        internal PrincipalContext Context { get; set; }

        public string Name { get; set; }

        public SecurityIdentifier Sid { get; internal set; }

        public void Dispose()
        {
        }
    }

    public abstract class AuthenticablePrincipal : Principal
    {
    }

    public class UserPrincipal : AuthenticablePrincipal
    {
        public UserPrincipal(PrincipalContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Finds the account whose name or SID is the given value, or null.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return context.ReadAccounts().FirstOrDefault(
                user => user.Name == identityValue || user.Sid.Value == identityValue);
        }
    }

    public class PrincipalSearcher : IDisposable
    {
        private readonly Principal queryFilter;

        public PrincipalSearcher(Principal queryFilter)
        {
            this.queryFilter = queryFilter;
        }

        /// <summary>
        /// Finds every account of the filter's context.
        /// </summary>
        public PrincipalSearchResult<Principal> FindAll()
        {
            return new PrincipalSearchResult<Principal>(queryFilter.Context.ReadAccounts()
                .Cast<Principal>().ToList());
        }

        public void Dispose()
        {
        }
    }

    public class PrincipalSearchResult<T> : IEnumerable<T>, IDisposable
    {
        private readonly List<T> results;

        internal PrincipalSearchResult(List<T> results)
        {
            this.results = results;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return results.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
