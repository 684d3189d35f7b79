using System;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// The product a line item orders, as copied from the product list.
    /// </summary>
    [Serializable]
    public class ProductInformation
    {
        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public string PartNumber { get; set; }

        public string Type { get; set; }
    }
}
