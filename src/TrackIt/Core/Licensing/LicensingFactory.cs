using TrackIt.Core.Credential;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// Hands out the licensing service.
    /// </summary>
    public static class LicensingFactory
    {
        public static Licensing GetInstance(SecurityCredentials credentials)
        {
            return new Licensing();
        }
    }
}
