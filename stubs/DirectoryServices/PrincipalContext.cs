// Stand-in for System.DirectoryServices.AccountManagement's domain sign-in (a Windows domain
// service). These machines belong to no domain: every credential check is refused and no
// account is found.
using System;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A connection to a Windows domain; here there is none to reach.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        public PrincipalContext(ContextType contextType, string name)
        {
        }

        public PrincipalContext(ContextType contextType, string name, string userName, string password)
            : this(contextType, name)
        {
        }

        /// <summary>
        /// Always false: no domain can confirm the account.
        /// </summary>
        public bool ValidateCredentials(string userName, string password)
        {
            return false;
        }

        public void Dispose()
        {
        }
    }
}
