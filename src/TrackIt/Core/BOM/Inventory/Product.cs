using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A product in the catalogue that tracked items are made from.
    /// </summary>
    [Serializable]
    public class Product : IBOMObject
    {
        public Product()
        {
            SummaryInfo = new ProductSummaryInfo();
        }

        public int Id { get; set; }

        public ProductSummaryInfo SummaryInfo { get; set; }

        /// <summary>
        /// Gets or sets the unit price the product is bought at.
        /// </summary>
        public double? Price { get; set; }
    }
}
