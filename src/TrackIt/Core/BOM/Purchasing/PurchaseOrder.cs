using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// An order placed with a vendor: its number and dates, who asked for it, the vendor, the
    /// billing and shipping details and the ordered line items.
    /// </summary>
    [Serializable]
    public class PurchaseOrder : LockableBOMObject
    {
        public PurchaseOrder()
        {
            BillingInformation = new BillingInformation();
            ShippingInformation = new ShippingInformation();
            VendorInformation = new VendorInformation();
            LineItems = new LineItemCollection();
            UserDefinedFields = new UserDefinedFieldCollection(
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Text, 4),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Date, 2),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Integer, 1),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Numeric, 1));
            Attachments = new List<string>();
        }

        public string Number { get; set; }

        public string Comment { get; set; }

        public string Note { get; set; }

        public DateTime? CreatedDate { get; set; }

        public DateTime? RequiredByDate { get; set; }

        /// <summary>
        /// Gets or sets the date the whole order was received; null while it is still open.
        /// </summary>
        public DateTime? ReceivedDate { get; set; }

        public UserInfo RequestedBy { get; set; }

        public BillingInformation BillingInformation { get; set; }

        public ShippingInformation ShippingInformation { get; set; }

        public VendorInformation VendorInformation { get; set; }

        public LineItemCollection LineItems { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; set; }

        /// <summary>
        /// Gets or sets the names of the files attached to the order.
        /// </summary>
        public List<string> Attachments { get; set; }

        /// <summary>
        /// Gets whether a technician holds the order's lock, as the last lock call found it.
        /// </summary>
        [JsonIgnore]
        public bool IsCurrentlyLocked
        {
            get { return WasLocked || !string.IsNullOrEmpty(LockedBy); }
        }

        /// <summary>
        /// Gets whether the order is still waiting for items: no received date, and not every
        /// line item fully received.
        /// </summary>
        [JsonIgnore]
        public bool IsOpen
        {
            get { return !ReceivedDate.HasValue && (LineItems.Count == 0 || LineItems.Any(i => !i.IsFullyReceived)); }
        }

        /// <summary>
        /// Gets whether the order is open past its required-by date.
        /// </summary>
        [JsonIgnore]
        public bool IsOverdue
        {
            get { return IsOpen && RequiredByDate.HasValue && RequiredByDate.Value.Date < DateTime.Today; }
        }
    }
}
