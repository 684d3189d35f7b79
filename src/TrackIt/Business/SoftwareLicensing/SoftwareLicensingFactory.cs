using TrackIt.Core.Credential;

namespace TrackIt.Business.SoftwareLicensing
{
    /// <summary>
    /// Hands out the software licensing business service.
    /// </summary>
    public static class SoftwareLicensingFactory
    {
        public static SoftwareLicensing GetInstance(SecurityCredentials credentials)
        {
            return new SoftwareLicensing(credentials);
        }
    }
}
