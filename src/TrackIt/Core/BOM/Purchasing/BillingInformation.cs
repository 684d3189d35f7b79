using System;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// The money side of a purchase order. SubTotal, SalesTax and Total are worked out from the
    /// line items and the other figures.
    /// </summary>
    [Serializable]
    public class BillingInformation
    {
        public string BillTo { get; set; }

        public string PaymentTerms { get; set; }

        public double? SubTotal { get; set; }

        public double? ShippingCost { get; set; }

        /// <summary>
        /// Gets or sets the tax rate in percent (8.25 for 8.25%).
        /// </summary>
        public double? TaxRate { get; set; }

        public double? SalesTax { get; set; }

        public double? PriceAdjustment { get; set; }

        public double? Total { get; set; }
    }
}
