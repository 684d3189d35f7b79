using System;

namespace TrackIt.Application.Web.TrackItWeb.Models.Common
{
  /// <summary>
  /// Base class for all DTOs in this directory
  /// </summary>
  public abstract class BaseDTO
  {
    /// <summary>
    /// Left at the default of zero unless a derived class sets it.
    /// </summary>
    protected int UndefinedId;

    /// <summary>
    /// Returns true if the user has authorization for the specified securable operation
    /// </summary>
    /// <param name="credentials"></param>
    /// <param name="securableOperation"></param>
    protected static bool IsAuthorizedForExecution(Core.Credential.SecurityCredentials credentials,
      Core.Security.SecurableOperation securableOperation)
    {
      // The security instance is disposed after each check, so every call gets a fresh one.
      using (var security = TrackIt.Core.Security.SecurityFactory.GetInstance())
      {
        return security.IsAuthorized(credentials, securableOperation,
          Core.Security.SecurableOperationPermission.Execute);
      }
    }
  }
}
