using TrackIt.Core.Credential;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// Hands out the inventory business service.
    /// </summary>
    public static class InventoryFactory
    {
        public static Inventory GetInstance(SecurityCredentials credentials)
        {
            return new Inventory(credentials);
        }
    }
}
