using System;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// An order placed with a vendor.
    /// </summary>
    [Serializable]
    public class PurchaseOrder : IBOMObject
    {
        public int Id { get; set; }
    }
}
