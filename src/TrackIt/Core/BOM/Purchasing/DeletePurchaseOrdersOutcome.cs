using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// The orders a delete left in place, by id, with the reason for each.
    /// </summary>
    [Serializable]
    public class DeletePurchaseOrdersOutcome : Dictionary<int, DeletePurchaseOrderFailureReason>
    {
    }
}
