/*
 * A plain list of purchase orders, built empty or from an existing sequence.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// A list of purchase orders.
    /// </summary>
    [Serializable]
    public class PurchaseOrderCollection : List<PurchaseOrder>
    {
        public PurchaseOrderCollection()
        {
        }

        /// <summary>
        /// Copies the sequence into a new list; the order objects themselves are shared.
        /// </summary>
        public PurchaseOrderCollection(IEnumerable<PurchaseOrder> purchaseOrders)
            : base(purchaseOrders)
        {
        }
    }
}
