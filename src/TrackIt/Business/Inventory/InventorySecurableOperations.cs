/*
 * Holds five read-only SecurableOperation values, each built from the group "Inventory" and its
 * own operation name; they are created once, when the class is first used, and every caller shares
 * the same instances.
 */
using TrackIt.Core.Security;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// The inventory operations a technician must be granted.
    /// </summary>
    public static class InventorySecurableOperations
    {
        public static readonly SecurableOperation ViewAsset = new SecurableOperation("Inventory", "ViewAsset");

        public static readonly SecurableOperation Audit = new SecurableOperation("Inventory", "Audit");

        public static readonly SecurableOperation AddAsset = new SecurableOperation("Inventory", "AddAsset");

        public static readonly SecurableOperation EditAsset = new SecurableOperation("Inventory", "EditAsset");

        public static readonly SecurableOperation DeleteAsset = new SecurableOperation("Inventory", "DeleteAsset");
    }
}
