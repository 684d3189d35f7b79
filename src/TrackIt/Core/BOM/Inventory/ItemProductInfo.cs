using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The product a tracked item is, as copied onto the item.
    /// </summary>
    [Serializable]
    public class ItemProductInfo
    {
        public int ProductId { get; set; }

        public string Product { get; set; }

        public string ProductType { get; set; }

        public string Manufacturer { get; set; }

        public string PartNumber { get; set; }
    }
}
