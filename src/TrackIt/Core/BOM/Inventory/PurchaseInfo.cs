using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// How a tracked item was bought.
    /// </summary>
    [Serializable]
    public class PurchaseInfo
    {
        public string PurchaseOrderNumber { get; set; }

        public DateTime? Date { get; set; }

        public double? Price { get; set; }
    }
}
