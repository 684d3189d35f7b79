using TrackIt.Core.Credential;

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// Hands out the purchasing business service.
    /// </summary>
    public static class PurchasingFactory
    {
        public static Purchasing GetInstance(SecurityCredentials credentials)
        {
            return new Purchasing(credentials);
        }
    }
}
