using TrackIt.Core.Credential;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// Checks the rights of the technician who makes the request.
    /// </summary>
    public static class UserSecurity
    {
        /// <summary>
        /// Gets whether the technician may use the operation with the permission.
        /// </summary>
        public static bool IsAuthorized(SecurityCredentials credentials, SecurableOperation operation, SecurableOperationPermission permission)
        {
            using (var security = SecurityFactory.GetInstance())
            {
                return security.IsAuthorized(credentials, operation, permission);
            }
        }
    }
}
