namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// Why a purchase order was not deleted.
    /// </summary>
    public enum DeletePurchaseOrderFailureReason
    {
        /// <summary>The order is closed (received) or another technician holds it.</summary>
        InvalidStatus,

        /// <summary>Requisition orders are linked to the order.</summary>
        HasLinkedRequisitionOrders,

        /// <summary>Items of the order were received already.</summary>
        HasReceivedItems,
    }
}
