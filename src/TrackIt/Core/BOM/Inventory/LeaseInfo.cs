using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The lease of a tracked item.
    /// </summary>
    [Serializable]
    public class LeaseInfo
    {
        public string ReferenceNumber { get; set; }

        public DateTime? ExpirationDate { get; set; }

        public double? Price { get; set; }
    }
}
