using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A tracked item: a part or product kept on an asset (or unassigned), with its serial
    /// number, purchase, lease, maintenance and warranty details.
    /// </summary>
    [Serializable]
    public class Item : IBOMObject
    {
        public Item()
        {
            ProductInfo = new ItemProductInfo();
            PurchaseInfo = new PurchaseInfo();
            LeaseInfo = new LeaseInfo();
            MaintenanceContractInfo = new MaintenanceContractInfo();
            UserDefinedFields = new UserDefinedFieldCollection(
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Text, 2),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Date, 2),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Numeric, 1),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Int, 1));
        }

        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the id of the asset the item is on, or 0 when unassigned.
        /// </summary>
        public int AssetId { get; set; }

        /// <summary>
        /// Gets or sets the asset the item is on, set when it is loaded with the asset.
        /// </summary>
        [JsonIgnore]
        public Asset Asset { get; set; }

        public ItemSource Source { get; set; }

        /// <summary>
        /// Gets or sets the value that tells the item apart in the audit it came from.
        /// </summary>
        public string KeyValue { get; set; }

        public string SerialNumber { get; set; }

        public TechnicianInfo InstalledUser { get; set; }

        public DateTime? InstalledDate { get; set; }

        public string Note { get; set; }

        public ItemProductInfo ProductInfo { get; set; }

        public PurchaseInfo PurchaseInfo { get; set; }

        public VendorInfo PurchaseVendor { get; set; }

        public LeaseInfo LeaseInfo { get; set; }

        public VendorInfo LeaseVendor { get; set; }

        public MaintenanceContractInfo MaintenanceContractInfo { get; set; }

        public DateTime? WarrantyExpirationDate { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; set; }

        /// <summary>
        /// Gets or sets whether the item is deleted; it stays restorable until the asset is saved.
        /// </summary>
        public bool IsDeleted { get; set; }
    }
}
