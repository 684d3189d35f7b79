using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The main facts of a product.
    /// </summary>
    [Serializable]
    public class ProductSummaryInfo
    {
        public string Name { get; set; }

        public ProductTypeInfo Type { get; set; }

        public string Manufacturer { get; set; }

        public string PartNumber { get; set; }
    }
}
