using System;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// The purchase order a licence was bought with.
    /// </summary>
    [Serializable]
    public class LicensePurchaseInformation
    {
        public string PurchaseOrderNumber { get; set; }

        public DateTime? PurchaseOrderDate { get; set; }
    }
}
