// Stand-in for System.DirectoryServices.AccountManagement (Windows domain sign-in); see
// PrincipalContext.cs.
using System.Security.Principal;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// A domain user account; with no domain, none is ever found.
    /// </summary>
    public class UserPrincipal
    {
        public SecurityIdentifier Sid { get; private set; }

        /// <summary>
        /// Always null: the stand-in domain holds no accounts.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            return null;
        }
    }
}
