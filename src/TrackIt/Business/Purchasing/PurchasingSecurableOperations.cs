using TrackIt.Core.Security;

namespace TrackIt.Business.Purchasing
{
    /// <summary>
    /// The operations of this part of the program a technician may be granted.
    /// </summary>
    public static class PurchasingSecurableOperations
    {
        public static readonly SecurableOperation ViewPurchaseOrder = new SecurableOperation("Purchasing", "ViewPurchaseOrder");

        public static readonly SecurableOperation AddPurchaseOrder = new SecurableOperation("Purchasing", "AddPurchaseOrder");

        public static readonly SecurableOperation ModifyPurchaseOrder = new SecurableOperation("Purchasing", "ModifyPurchaseOrder");

        public static readonly SecurableOperation DeletePurchaseOrder = new SecurableOperation("Purchasing", "DeletePurchaseOrder");
    }
}
