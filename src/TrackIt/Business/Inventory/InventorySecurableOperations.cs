using TrackIt.Core.Security;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// The inventory operations a technician must be granted.
    /// </summary>
    public static class InventorySecurableOperations
    {
        public static readonly SecurableOperation AddAsset = new SecurableOperation("AddAsset");

        public static readonly SecurableOperation EditAsset = new SecurableOperation("EditAsset");

        public static readonly SecurableOperation DeleteAsset = new SecurableOperation("DeleteAsset");
    }
}
