/*
 * Takes a flat, read-only snapshot of a software license for display. All properties have private
 * setters, so only the constructor that takes a SoftwareLicense fills them, through
 * FromSoftwareLicense. The parameterless constructor leaves every property at its default.
 * Referenced objects such as department, location, title and vendor are each reduced to a single
 * string, which is empty when the reference is null.
 */
using System;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models.SoftwareLicensing
{
    public class SoftwareLicenseDTO : BaseDTO
	{
		public String ActivationKey
		{
			get;
			private set;
		}

        public Int32 AssociatedAssetsCount
		{
			get;
			private set;
		}

        public Int32 AttachmentsCount
		{
			get;
			private set;
		}

        public Int32 AvailableCount
		{
			get;
			private set;
		}

        public String Comments
		{
			get;
			private set;
		}

        /// <summary>
        /// Non-nullable, unlike the expiration, retired and purchase order dates, and copied with
        /// no time-zone conversion.
        /// </summary>
        public DateTime CreatedDate
		{
			get;
			private set;
		}

        public String Department
		{
			get;
			private set;
		}

        public String Description
		{
			get;
			private set;
		}

        public DateTime? ExpirationDate
		{
			get;
			private set;
		}

        public Int32 FamilyId
		{
			get;
			private set;
		}

        public Int32 Id
		{
			get;
			private set;
		}

        public Boolean IsExpired
		{
			get;
			private set;
		}

        public Boolean IsRetired
		{
			get;
			private set;
		}

        public String LastModifiedBy
		{
			get;
			private set;
		}

        public DateTime LastModifiedDate
		{
			get;
			private set;
		}

        public Int32 LicenseCount
		{
			get;
			private set;
		}

        public String Location
		{
			get;
			private set;
		}

        public String Origin
		{
			get;
			private set;
		}

        public Int32 PreviousLicenseId
		{
			get;
			private set;
		}

        public DateTime? PurchaseOrderDate
		{
			get;
			private set;
		}

        public String PurchaseOrderNumber
		{
			get;
			private set;
		}

        public DateTime? RetiredDate
		{
			get;
			private set;
		}

        public String SerialNumber
		{
			get;
			private set;
		}

        public String SoftwareTitle
		{
			get;
			private set;
		}

        public String Source
		{
			get;
			private set;
		}

        public String Status
		{
			get;
			private set;
		}

        public String Type
		{
			get;
			private set;
		}

        public String Vendor
		{
			get;
			private set;
		}

        public Boolean WorkOrderForExpired
		{
			get;
			private set;
		}

        public Boolean WorkOrderForPendingExpiration
		{
			get;
			private set;
		}

        /// <summary>
        /// No setter can be reached from outside, so strings stay null, counts 0, flags false, and
        /// CreatedDate and LastModifiedDate stay at DateTime.MinValue.
        /// </summary>
        public SoftwareLicenseDTO()
		{
		}

		public SoftwareLicenseDTO(SoftwareLicense license)
		{
			FromSoftwareLicense(license);
		}

		/// <summary>
		/// Copies the license field by field. PurchaseInformation is dereferenced without a null
		/// check, so the license must carry one.
		/// </summary>
		private void FromSoftwareLicense(SoftwareLicense license)
		{
			this.ActivationKey = license.ActivationKey;
			this.AssociatedAssetsCount = license.AssociatedAssetsCount;
			this.AttachmentsCount = license.AttachmentsCount;
			this.AvailableCount = license.AvailableCount;
			this.Comments = license.Comments;
			this.CreatedDate = license.CreatedDate;
			// Each reference is replaced by one display string, and null becomes an empty string,
			// e.g. a license with no department gets Department "".
			this.Department = (license.Department != null) ? license.Department.Name : string.Empty;
			this.Description = license.Description;
			this.ExpirationDate = license.ExpirationDate;
			this.FamilyId = license.FamilyId;
			this.Id = license.Id;
			this.IsExpired = license.IsExpired;
			this.IsRetired = license.IsRetired;
			this.LastModifiedBy = (license.LastModifiedBy != null) ? license.LastModifiedBy.Name : string.Empty;
			this.LastModifiedDate = license.LastModifiedDate;
			this.LicenseCount = license.LicenseCount;
			this.Location = (license.Location != null) ? license.Location.Name : string.Empty;
			// Origin uses LocalizedName and Status uses Description, while the other references
			// use Name.
			this.Origin = (license.Origin != null) ? license.Origin.LocalizedName : string.Empty;
			this.PreviousLicenseId = license.PreviousLicenseId;
			this.PurchaseOrderDate = license.PurchaseInformation.PurchaseOrderDate;
			this.PurchaseOrderNumber = license.PurchaseInformation.PurchaseOrderNumber;
			this.RetiredDate = license.RetiredDate;
			this.SerialNumber = license.SerialNumber;
			this.SoftwareTitle = (license.Title != null) ? license.Title.Name : string.Empty;
			this.Source = (license.SourceType != null) ? license.SourceType.Name : string.Empty;
            this.Status = (license.Status != null) ? license.Status.Description : string.Empty;
            this.Type = (license.Type != null) ? license.Type.Name : string.Empty;
			this.Vendor = (license.Vendor != null) ? license.Vendor.Name : string.Empty;
			this.WorkOrderForExpired = license.WorkOrderForExpired;
			this.WorkOrderForPendingExpiration = license.WorkOrderForPendingExpiration;
		}
	}
}
