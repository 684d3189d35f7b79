/*
 * Carries an inventory item's fields between an Item object and a flat form model: FromItem, run
 * by the Item constructor, fills the DTO, and ToItem writes edited values back onto an existing
 * Item. Linked technician and vendor objects become plain names on the way out and are rebuilt
 * from those names on the way in, with an empty name giving a null link. Six user defined fields
 * map to fixed slots of the item's UserDefinedFields table, and both directions must use the same
 * slot for each property. ToItem writes back only part of what FromItem reads.
 */
using System;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    /// <summary>
    /// Item details for item add and editing.
    /// </summary>
    public class ItemDTO : BaseDTO
    {
        /// <summary>
        /// Id, AssetId, KeyValue, Source and the four product fields are filled only by FromItem;
        /// ToItem never assigns them, so edits to them do not reach the Item.
        /// </summary>
        public int Id { get; set; }

        public int AssetId { get; set; }

        public DateTime? InstalledDate { get; set; }

        public string InstalledUser { get; set; }

        public string KeyValue { get; set; }

        public DateTime? LeaseExpirationDate { get; set; }

        public double? LeasePrice { get; set; }

        public string LeaseReferenceNumber { get; set; }

        public string LeaseVendor { get; set; }

        public DateTime? MaintenanceExpirationDate { get; set; }

        public double? MaintenancePrice { get; set; }

        public string MaintenanceReferenceNumber { get; set; }

        public string MaintenanceVendor { get; set; }

        public string Note { get; set; }

        public string Manufacturer { get; set; }

        public string PartNumber { get; set; }

        public string Product { get; set; }

        public string ProductType { get; set; }

        public DateTime? PurchaseDate { get; set; }

        public double? PurchasePrice { get; set; }

        public string PurchaseOrderNumber { get; set; }

        public string PurchaseVendor { get; set; }

        public string SerialNumber { get; set; }

        /// <summary>
        /// Holds the item's Source enum as its integer value, produced by a cast in FromItem.
        /// </summary>
        public int Source { get; set; }

        public DateTime? WarrantyExpirationDate { get; set; }

        // user defined fields
        public string UdfText1 { get; set; }

        public string UdfText2 { get; set; }

        public DateTime? UdfDate1 { get; set; }

        public DateTime? UdfDate2 { get; set; }

        public double? UdfNumeric { get; set; }

        public int? UdfInt { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ItemDTO"/> class.
        /// </summary>
        public ItemDTO()
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ItemDTO"/> class.
        /// </summary>
        /// <param name="item">The item.</param>
        public ItemDTO(Item item)
        {
            // FromItem reads every source property, including item.Asset.Id and the nested info
            // objects, so the item and those parts must be non-null here.
            FromItem(item);
        }

        /// <summary>
        /// Transfers Item details to an Item object.
        /// </summary>
        /// <param name="item">The item.</param>
        public void ToItem(Item item)
        {
            item.SerialNumber = SerialNumber.EmptyStringToNull();

            // A null or empty name stores null instead of a TechnicianInfo; otherwise a new info
            // object is built from the name alone, matching FromItem, which keeps only Name.
            item.InstalledUser =
                string.IsNullOrEmpty(InstalledUser) ? null : new TrackIt.Core.BOM.Administration.TechnicianInfo(InstalledUser);
            item.InstalledDate = InstalledDate;
            // Note goes through the same EmptyStringToNull then NormalizeLineBreaks chain that
            // LibraryItemDTO uses for its Comments field.
            item.Note = Note.EmptyStringToNull().NormalizeLineBreaks();

            item.PurchaseInfo.PurchaseOrderNumber = PurchaseOrderNumber.EmptyStringToNull();
            item.PurchaseInfo.Date = PurchaseDate;
            item.PurchaseVendor =
                string.IsNullOrEmpty(PurchaseVendor) ? null : new TrackIt.Core.BOM.Administration.VendorInfo(PurchaseVendor);
            item.PurchaseInfo.Price = PurchasePrice;

            item.LeaseInfo.ReferenceNumber = LeaseReferenceNumber.EmptyStringToNull();
            item.LeaseInfo.ExpirationDate = LeaseExpirationDate;
            item.LeaseVendor =
                string.IsNullOrEmpty(LeaseVendor) ? null : new TrackIt.Core.BOM.Administration.VendorInfo(LeaseVendor);
            item.LeaseInfo.Price = LeasePrice;

            item.MaintenanceContractInfo.ExpirationDate = MaintenanceExpirationDate;
            // Unlike the purchase and lease vendors, which sit directly on the Item, the
            // maintenance vendor lives inside MaintenanceContractInfo, and FromItem reads it from
            // the same place.
            item.MaintenanceContractInfo.Vendor =
                string.IsNullOrEmpty(MaintenanceVendor) ? null : new TrackIt.Core.BOM.Administration.VendorInfo(MaintenanceVendor);
            item.MaintenanceContractInfo.ReferenceNumber = MaintenanceReferenceNumber.EmptyStringToNull();
            item.MaintenanceContractInfo.Price = MaintenancePrice;

            item.WarrantyExpirationDate = WarrantyExpirationDate;

            // update numeric udf
            item.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value =
                UdfNumeric;

            // update date [0]
            item.UserDefinedFields[UserDefinedFieldType.Date][0].Value =
                UdfDate1;

            // update text [0]
            item.UserDefinedFields[UserDefinedFieldType.Text][0].Value =
                UdfText1.EmptyStringToNull();

            // update int
            item.UserDefinedFields[UserDefinedFieldType.Int][0].Value =
                UdfInt;

            // update date [1]
            item.UserDefinedFields[UserDefinedFieldType.Date][1].Value =
                UdfDate2;

            // update text [1]
            item.UserDefinedFields[UserDefinedFieldType.Text][1].Value =
                UdfText2.EmptyStringToNull();
        }

        /// <summary>
        /// Reverses ToItem's slot mapping: UdfText1 and UdfText2 read Text slots 0 and 1, UdfDate1
        /// and UdfDate2 read Date slots 0 and 1, and UdfNumeric and UdfInt read slot 0 of their
        /// types; changing the slot on only one side would swap values on a round trip.
        /// </summary>
        private void FromItem(Item item)
        {
            Id = item.Id;
            AssetId = item.Asset.Id;
            InstalledDate = item.InstalledDate;
            // A missing technician becomes null, and an existing one is reduced to its Name, which
            // is all ToItem needs to rebuild it.
            InstalledUser = item.InstalledUser == null ? null : item.InstalledUser.Name;
            KeyValue = item.KeyValue;
            LeaseExpirationDate = item.LeaseInfo.ExpirationDate;
            LeasePrice = item.LeaseInfo.Price;
            LeaseReferenceNumber = item.LeaseInfo.ReferenceNumber;
            LeaseVendor = item.LeaseVendor == null ? null : item.LeaseVendor.Name;
            MaintenanceExpirationDate = item.MaintenanceContractInfo.ExpirationDate;
            MaintenancePrice = item.MaintenanceContractInfo.Price;
            MaintenanceReferenceNumber = item.MaintenanceContractInfo.ReferenceNumber;
            MaintenanceVendor = item.MaintenanceContractInfo.Vendor == null ? null : item.MaintenanceContractInfo.Vendor.Name;
            Note = item.Note;
            Manufacturer = item.ProductInfo.Manufacturer;
            PartNumber = item.ProductInfo.PartNumber;
            Product = item.ProductInfo.Product;
            ProductType = item.ProductInfo.ProductType;
            PurchaseDate = item.PurchaseInfo.Date;
            PurchasePrice = item.PurchaseInfo.Price;
            PurchaseOrderNumber = item.PurchaseInfo.PurchaseOrderNumber;
            PurchaseVendor = item.PurchaseVendor == null ? null : item.PurchaseVendor.Name;
            SerialNumber = item.SerialNumber;
            Source = (int)item.Source;
            WarrantyExpirationDate = item.WarrantyExpirationDate;

            // text
            UdfText1 = item.UserDefinedFields[UserDefinedFieldType.Text][0].Value as string; 
            UdfText2 = item.UserDefinedFields[UserDefinedFieldType.Text][1].Value as string; 

            // date
            UdfDate1 = item.UserDefinedFields[UserDefinedFieldType.Date][0].Value as DateTime?;
            // The as casts yield null instead of throwing when a slot holds a value of another
            // type; for example, a boxed int in the Numeric slot gives a null UdfNumeric, and a
            // later ToItem writes that null back.
            UdfDate2 = item.UserDefinedFields[UserDefinedFieldType.Date][1].Value as DateTime?;

            // numeric
            UdfNumeric = item.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value as double?;

            // int
            UdfInt = item.UserDefinedFields[UserDefinedFieldType.Int][0].Value as int?;
        }
    }
}
