using TrackIt.Core.Credential;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// Hands out the administration business service.
    /// </summary>
    public static class AdministrationFactory
    {
        public static Administration GetInstance(SecurityCredentials credentials)
        {
            return new Administration(credentials);
        }
    }
}
