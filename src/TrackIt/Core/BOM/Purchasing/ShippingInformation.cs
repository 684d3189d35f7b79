using System;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// Where a purchase order is shipped, with a comment on the shipping.
    /// </summary>
    [Serializable]
    public class ShippingInformation
    {
        public string ShipTo { get; set; }

        public string Comment { get; set; }
    }
}
