/*
 * Carries a purchase order from the business object to the web layer and back. The constructor
 * fills the object through SetValues, then gives it a fresh Guid and an InstanceId, while
 * UpdatePurchaseOrder copies the editable fields back onto a PurchaseOrder. Both directions run
 * the purchasing CalculateTotal on the order: before reading in SetValues and after writing in
 * UpdatePurchaseOrder. Dates are kept in universal time in private fields and surfaced as local
 * time. User-defined fields map to fixed slots in the order's UserDefinedFields.
 */
using System;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.Purchasing;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Purchasing;
using TrackIt.Core.Credential;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models.Purchasing
{
    public class PurchaseOrderDTO : BaseDTO
    {
        /// <summary>
        /// Backing fields for the date properties; each holds either null or a value already
        /// converted to universal time.
        /// </summary>
        private DateTime? _createdDate;
        private DateTime? _receivedDate;
        private DateTime? _requiredByDate;
        private DateTime? _udfDate1;
        private DateTime? _udfDate2;

        public Guid Guid
        {
            get;
            set;
        }

        public Int32 InstanceId
        {
            get;
            set;
        }

        public String Comment
        {
            get;
            set;
        }

        /// <summary>
        /// The setter stores the value as universal time and the getter returns it as local time,
        /// so reading the value and writing it back keeps it. The other date properties behave the
        /// same way.
        /// </summary>
        public DateTime? CreatedDate
        {
            // Null passes through unchanged; otherwise the stored UTC value is converted back,
            // e.g. on a machine at UTC+2 a stored 08:00 comes back as 10:00.
            get
            {
                if (!_createdDate.HasValue)
                {
                    return _createdDate;
                }

                return _createdDate.Value.ToLocalTime();
            }

            set
            {
                // The null-conditional keeps null as null; ToUniversalTime treats a value of
                // Unspecified kind as local, so 10:00 at UTC+2 is stored as 08:00.
                _createdDate = value?.ToUniversalTime();
            }
        }

        public Int32 Id
        {
            get;
            set;
        }

        public Boolean IsCurrentlyLocked
        {
            get;
            set;
        }

        public Boolean IsOpen
        {
            get;
            set;
        }

        public Boolean IsOverdue
        {
            get;
            set;
        }

        public String LockedBy
        {
            get;
            set;
        }

        public String Note
        {
            get;
            set;
        }

        public String Number
        {
            get;
            set;
        }

        /// <summary>
        /// Same universal-time storage and local-time reading as CreatedDate.
        /// </summary>
        public DateTime? ReceivedDate
        {
            get
            {
                if (!_receivedDate.HasValue)
                {
                    return _receivedDate;
                }

                return _receivedDate.Value.ToLocalTime();
            }

            set
            {
                _receivedDate = value?.ToUniversalTime();
            }
        }

        public String RequestedByFullName
        {
            get;
            set;
        }

        public DateTime? RequiredByDate
        {
            get
            {
                if (!_requiredByDate.HasValue)
                {
                    return _requiredByDate;
                }

                return _requiredByDate.Value.ToLocalTime();
            }

            set
            {
                _requiredByDate = value?.ToUniversalTime();
            }
        }

        /// <summary>
        /// Copied from the order and combined with its Id and the caller's permission to decide
        /// IsReadOnly in SetValues.
        /// </summary>
        public Boolean WasAlreadyLockedBySelf
        {
            get;
            set;
        }

        public Boolean WasLocked
        {
            get;
            set;
        }

        public String PaymentTerms
        {
            get;
            set;
        }

        public String UdfText1
        {
            get;
            set;
        }

        public String UdfText2
        {
            get;
            set;
        }

        public String UdfText3
        {
            get;
            set;
        }

        public String UdfText4
        {
            get;
            set;
        }

        /// <summary>
        /// The two user-defined date fields use the same conversion, so the values that
        /// UpdatePurchaseOrder writes back to the order come out in local time.
        /// </summary>
        public DateTime? UdfDate1
        {
            get
            {
                if (!_udfDate1.HasValue)
                {
                    return _udfDate1;
                }

                return _udfDate1.Value.ToLocalTime();
            }

            set
            {
                _udfDate1 = value?.ToUniversalTime();
            }
        }

        public DateTime? UdfDate2
        {
            get
            {
                if (!_udfDate2.HasValue)
                {
                    return _udfDate2;
                }

                return _udfDate2.Value.ToLocalTime();
            }

            set
            {
                _udfDate2 = value?.ToUniversalTime();
            }
        }

        /// <summary>
        /// Null when the order's numeric or integer slot holds no value of the matching type,
        /// because SetValues reads it with an as cast.
        /// </summary>
        public Double? UdfNumeric
        {
            get;
            set;
        }

        public Int32? UdfInt
        {
            get;
            set;
        }

        public Int32 AttachmentCount
        {
            get;
            set;
        }

        /// <summary>
        /// Derived in SetValues rather than copied from the order; UpdatePurchaseOrder does not
        /// consult it.
        /// </summary>
        public Boolean IsReadOnly
        {
            get;
            set;
        }

        public String BillTo
        {
            get;
            set;
        }

        /// <summary>
        /// SetValues sets the billing amounts to 0 rather than null when the order has none;
        /// UpdatePurchaseOrder writes back only ShippingCost, TaxRate and PriceAdjustment.
        /// </summary>
        public Double? SubTotal
        {
            get;
            set;
        }

        public Double? ShippingCost
        {
            get;
            set;
        }

        public Double? TaxRate
        {
            get;
            set;
        }

        public Double? SalesTax
        {
            get;
            set;
        }

        public Double? PriceAdjustment
        {
            get;
            set;
        }

        public Double? Total
        {
            get;
            set;
        }

        public String ShipTo
        {
            get;
            set;
        }

        public String ShippingInformation
        {
            get;
            set;
        }

        public String VendorName
        {
            get;
            set;
        }

        public String AddressLine1
        {
            get;
            set;
        }

        public String AddressLine2
        {
            get;
            set;
        }

        public String AddressLine3
        {
            get;
            set;
        }

        public String VendorContact
        {
            get;
            set;
        }

        public String VendorPhoneNumber
        {
            get;
            set;
        }

        public String VendorFaxNumber
        {
            get;
            set;
        }

        /// <summary>
        /// SetValues runs first. InstanceId then takes the order's Id when it is nonzero, e.g.
        /// order 57 gets InstanceId 57. An unsaved order (Id 0) gets TemporaryIdGenerator.NextId
        /// instead.
        /// </summary>
        public PurchaseOrderDTO(PurchaseOrder purchaseOrder, SecurityCredentials credentials)
        {
            this.SetValues(purchaseOrder, credentials);
            // A new Guid on every construction, so two DTOs built from the same order have
            // different Guids.
            this.Guid = Guid.NewGuid();
            this.InstanceId = (purchaseOrder.Id != 0) ? purchaseOrder.Id : TemporaryIdGenerator.NextId;
        }

        /// <summary>
        /// Leaves all properties at their defaults: null strings, dates and amounts, zero counts,
        /// false flags and Guid.Empty.
        /// </summary>
        public PurchaseOrderDTO()
        {
        }

        /// <summary>
        /// Runs CalculateTotal on the given order before copying, so the billing figures read
        /// afterwards are those present after that call. BillingInformation, ShippingInformation,
        /// VendorInformation, its Address, Phone and Fax, Attachments and the user-defined slots
        /// are dereferenced without null checks, so the order must carry them.
        /// </summary>
        public void SetValues(PurchaseOrder purchaseOrder, SecurityCredentials credentials)
        {
            // The Purchasing instance from the factory is disposed when the using block ends,
            // before any field is copied.
            using (TrackIt.Business.Purchasing.Purchasing purchasing = PurchasingFactory.GetInstance(credentials))
            {
                purchasing.CalculateTotal(purchaseOrder);
            }

            this.Comment = purchaseOrder.Comment;
            this.CreatedDate = purchaseOrder.CreatedDate;
            this.Id = purchaseOrder.Id;
            this.IsCurrentlyLocked = purchaseOrder.IsCurrentlyLocked;
            this.IsOpen = purchaseOrder.IsOpen;
            this.IsOverdue = purchaseOrder.IsOverdue;
            this.LockedBy = purchaseOrder.LockedBy;
            this.Note = purchaseOrder.Note;
            this.Number = purchaseOrder.Number;
            this.ReceivedDate = purchaseOrder.ReceivedDate;
            // A missing requester or vendor becomes an empty string rather than null.
            this.RequestedByFullName = (purchaseOrder.RequestedBy != null) ? purchaseOrder.RequestedBy.FullName : string.Empty;
            this.RequiredByDate = purchaseOrder.RequiredByDate;
            this.WasAlreadyLockedBySelf = purchaseOrder.WasAlreadyLockedBySelf;
            this.WasLocked = purchaseOrder.WasLocked;
            this.PaymentTerms = purchaseOrder.BillingInformation.PaymentTerms;
            // Text slots 0 to 3 feed UdfText1 to UdfText4. The as cast plus ?? turns a null or
            // non-string slot value into an empty string.
            this.UdfText1 = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][0].Value as String ?? String.Empty;
            this.UdfText2 = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][1].Value as String ?? String.Empty;
            this.UdfText3 = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][2].Value as String ?? String.Empty;
            this.UdfText4 = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][3].Value as String ?? String.Empty;
            // Date, integer and numeric slots have no fallback, so a null or differently typed
            // value leaves the property null. Dates pass through the UdfDate setters and are
            // stored as universal time.
            this.UdfDate1 = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Date][0].Value as DateTime?;
            this.UdfDate2 = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Date][1].Value as DateTime?;
            this.UdfInt = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Integer][0].Value as Int32?;
            this.UdfNumeric = purchaseOrder.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value as Double?;
            this.AttachmentCount = purchaseOrder.Attachments.Count;
            this.BillTo = purchaseOrder.BillingInformation.BillTo;
            // Missing amounts become 0, e.g. an order without a tax rate reports TaxRate 0, so
            // none of these six is null after SetValues.
            this.SubTotal = purchaseOrder.BillingInformation.SubTotal ?? 0;
            this.ShippingCost = purchaseOrder.BillingInformation.ShippingCost ?? 0;
            this.TaxRate = purchaseOrder.BillingInformation.TaxRate ?? 0;
            this.SalesTax = purchaseOrder.BillingInformation.SalesTax ?? 0;
            this.PriceAdjustment = purchaseOrder.BillingInformation.PriceAdjustment ?? 0;
            this.Total = purchaseOrder.BillingInformation.Total ?? 0;
            this.ShipTo = purchaseOrder.ShippingInformation.ShipTo;
            this.ShippingInformation = purchaseOrder.ShippingInformation.Comment;
            this.VendorName = (purchaseOrder.VendorInformation.Vendor != null) ? purchaseOrder.VendorInformation.Vendor.Name : string.Empty;
            this.AddressLine1 = purchaseOrder.VendorInformation.Address.Line1;
            this.AddressLine2 = purchaseOrder.VendorInformation.Address.Line2;
            this.AddressLine3 = purchaseOrder.VendorInformation.Address.Line3;
            this.VendorContact = purchaseOrder.VendorInformation.Contact;
            this.VendorPhoneNumber = purchaseOrder.VendorInformation.Phone.Number;
            this.VendorFaxNumber = purchaseOrder.VendorInformation.Fax.Number;

            // && binds tighter than ||, so this reads: Id == 0, or (WasLocked or
            // WasAlreadyLockedBySelf) and authorized for ModifyPurchaseOrder. An unsaved order is
            // editable whatever the permission. A saved order with WasLocked true but no
            // permission is read-only, and so is any saved order with neither lock flag set.
            var isEditable = (purchaseOrder.Id == 0 || (purchaseOrder.WasLocked || purchaseOrder.WasAlreadyLockedBySelf) && IsAuthorizedForExecution(credentials, PurchasingSecurableOperations.ModifyPurchaseOrder));

            this.IsReadOnly = !isEditable;
        }

        /// <summary>
        /// Writes the DTO's editable fields onto an existing order, then runs CalculateTotal on it.
        /// Id, the lock fields, IsOpen, IsOverdue, AttachmentCount, SubTotal, SalesTax and Total
        /// are not copied back.
        /// </summary>
        public void UpdatePurchaseOrder(PurchaseOrder purchaseOrder, SecurityCredentials credentials)
        {
            // The requester is rebuilt from the full name alone through the UserInfo constructor;
            // a null or empty name sets it to null.
            purchaseOrder.RequestedBy = (!String.IsNullOrEmpty(this.RequestedByFullName)) ?
                new TrackIt.Core.BOM.Administration.UserInfo(this.RequestedByFullName) :
                null;

            purchaseOrder.Number = this.Number;
            // These getters return local time, so the order receives the local form of each date,
            // e.g. a value stored as 08:00 UTC is handed over as 10:00 at UTC+2.
            purchaseOrder.CreatedDate = this.CreatedDate;
            purchaseOrder.RequiredByDate = this.RequiredByDate;
            purchaseOrder.ReceivedDate = this.ReceivedDate;
            purchaseOrder.BillingInformation.PaymentTerms = this.PaymentTerms.EmptyStringToNull();
            purchaseOrder.Comment = this.Comment.EmptyStringToNull();
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][0].Value = this.UdfText1.EmptyStringToNull();
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][1].Value = this.UdfText2.EmptyStringToNull();
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][2].Value = this.UdfText3.EmptyStringToNull();
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Text][3].Value = this.UdfText4.EmptyStringToNull();
            // User-defined dates also go back as local time; the integer and numeric slots take
            // the nullable values as they are.
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Date][0].Value = this.UdfDate1;
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Date][1].Value = this.UdfDate2;
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Integer][0].Value = this.UdfInt;
            purchaseOrder.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value = this.UdfNumeric;
            // BillTo, ShipTo, the shipping comment and Note also pass through NormalizeLineBreaks,
            // which is chained on the result of EmptyStringToNull; the single-line fields get only
            // EmptyStringToNull.
            purchaseOrder.BillingInformation.BillTo = this.BillTo.EmptyStringToNull().NormalizeLineBreaks();
            purchaseOrder.BillingInformation.ShippingCost = this.ShippingCost;
            purchaseOrder.BillingInformation.TaxRate = this.TaxRate;
            purchaseOrder.BillingInformation.PriceAdjustment = this.PriceAdjustment;
            purchaseOrder.ShippingInformation.ShipTo = this.ShipTo.EmptyStringToNull().NormalizeLineBreaks();
            purchaseOrder.ShippingInformation.Comment = this.ShippingInformation.EmptyStringToNull().NormalizeLineBreaks();

            // When a name is given, the order's existing VendorInfo is reused and renamed, or a
            // new one is created if the order has none. When EmptyStringToNull returns null, the
            // order's vendor is set to null.
            var vendorName = this.VendorName.EmptyStringToNull();
            TrackIt.Core.BOM.Administration.VendorInfo vendor = null;

            if (vendorName != null)
            {
                vendor = purchaseOrder.VendorInformation.Vendor ?? new TrackIt.Core.BOM.Administration.VendorInfo();
                vendor.Name = vendorName;
            }

            purchaseOrder.VendorInformation.Vendor = vendor;
            purchaseOrder.VendorInformation.Address.Line1 = this.AddressLine1.EmptyStringToNull();
            purchaseOrder.VendorInformation.Address.Line2 = this.AddressLine2.EmptyStringToNull();
            purchaseOrder.VendorInformation.Address.Line3 = this.AddressLine3.EmptyStringToNull();
            purchaseOrder.VendorInformation.Contact = this.VendorContact.EmptyStringToNull();
            purchaseOrder.VendorInformation.Phone.Number = this.VendorPhoneNumber.EmptyStringToNull();
            purchaseOrder.VendorInformation.Fax.Number = this.VendorFaxNumber.EmptyStringToNull();
            purchaseOrder.Note = this.Note.EmptyStringToNull().NormalizeLineBreaks();

            // Runs after all billing inputs are written, so the recalculation sees the updated
            // ShippingCost, TaxRate and PriceAdjustment.
            using (TrackIt.Business.Purchasing.Purchasing purchasing = PurchasingFactory.GetInstance(credentials))
            {
                purchasing.CalculateTotal(purchaseOrder);
            }
        }
    }
}
