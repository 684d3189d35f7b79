using System;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The maintenance contract of a tracked item.
    /// </summary>
    [Serializable]
    public class MaintenanceContractInfo
    {
        public string ReferenceNumber { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public VendorInfo Vendor { get; set; }

        public double? Price { get; set; }
    }
}
