using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// One product ordered on a purchase order: its quantity and price, how many were received,
    /// and whether tracked items or software licences are made for it.
    /// </summary>
    [Serializable]
    public class LineItem
    {
        public LineItem()
        {
            ProductInformation = new ProductInformation();
            LicenseCreationMethod = LicenseCreationMethod.OneLicensePerItem;
        }

        /// <summary>
        /// Gets or sets the id, unique within the order.
        /// </summary>
        public int Id { get; set; }

        public string PurchaseOrderNumber { get; set; }

        public ProductInformation ProductInformation { get; set; }

        public int? Quantity { get; set; }

        public double? Price { get; set; }

        /// <summary>
        /// Gets or sets how many items are received at the next receive; not stored.
        /// </summary>
        [JsonIgnore]
        public int CurrentItemReceiveCount { get; set; }

        public int? ItemsReceivedCount { get; set; }

        public int? ItemsCreatedCount { get; set; }

        public bool ShouldCreateTrackedItems { get; set; }

        public bool ShouldCreateSoftwareLicenses { get; set; }

        public LicenseCreationMethod LicenseCreationMethod { get; set; }

        public int? LicenseCount { get; set; }

        public int? LicensesCreatedCount { get; set; }

        /// <summary>
        /// Gets whether as many items were received as were ordered.
        /// </summary>
        [JsonIgnore]
        public bool IsFullyReceived
        {
            get { return (ItemsReceivedCount ?? 0) >= (Quantity ?? 0) && (Quantity ?? 0) > 0; }
        }

        /// <summary>
        /// Gets the price times the quantity.
        /// </summary>
        [JsonIgnore]
        public double Total
        {
            get { return (Price ?? 0) * (Quantity ?? 0); }
        }
    }
}
