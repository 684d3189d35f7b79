using System;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// A licence bought for a software title: how many seats it gives, its key and its terms,
    /// and where it came from.
    /// </summary>
    [Serializable]
    public class SoftwareLicense : IBOMObject
    {
        public SoftwareLicense()
        {
            PurchaseInformation = new LicensePurchaseInformation();
            AssignedAssetIds = new IdCollection();
        }

        public int Id { get; set; }

        public SoftwareTitle Title { get; set; }

        public string Description { get; set; }

        public string SerialNumber { get; set; }

        public string ActivationKey { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Gets or sets how many assets the licence may be assigned to.
        /// </summary>
        public int LicenseCount { get; set; }

        /// <summary>
        /// Gets or sets the ids of the assets the licence is assigned to.
        /// </summary>
        public IdCollection AssignedAssetIds { get; set; }

        /// <summary>
        /// Gets how many assets the licence is assigned to.
        /// </summary>
        [JsonIgnore]
        public int AssociatedAssetsCount
        {
            get { return AssignedAssetIds == null ? 0 : AssignedAssetIds.Count; }
        }

        public int AttachmentsCount { get; set; }

        /// <summary>
        /// Gets how many more assets the licence may be assigned to.
        /// </summary>
        [JsonIgnore]
        public int AvailableCount
        {
            get { return Math.Max(0, LicenseCount - AssociatedAssetsCount); }
        }

        public DateTime CreatedDate { get; set; }

        public DateTime LastModifiedDate { get; set; }

        public TechnicianInfo LastModifiedBy { get; set; }

        public DateTime? ExpirationDate { get; set; }

        [JsonIgnore]
        public bool IsExpired
        {
            get { return ExpirationDate.HasValue && ExpirationDate.Value < DateTime.Now; }
        }

        public DateTime? RetiredDate { get; set; }

        [JsonIgnore]
        public bool IsRetired
        {
            get { return RetiredDate.HasValue; }
        }

        /// <summary>
        /// Gets or sets the id of the licence families that renewals share.
        /// </summary>
        public int FamilyId { get; set; }

        /// <summary>
        /// Gets or sets the id of the licence this one renews, 0 for none.
        /// </summary>
        public int PreviousLicenseId { get; set; }

        public DepartmentInfo Department { get; set; }

        public LocationInfo Location { get; set; }

        public VendorInfo Vendor { get; set; }

        public LicensePurchaseInformation PurchaseInformation { get; set; }

        public LicenseOrigin Origin { get; set; }

        public LicenseSourceType SourceType { get; set; }

        public LicenseStatus Status { get; set; }

        public LicenseType Type { get; set; }

        public bool WorkOrderForExpired { get; set; }

        public bool WorkOrderForPendingExpiration { get; set; }
    }
}
