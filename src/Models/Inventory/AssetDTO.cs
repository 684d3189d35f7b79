/*
 * Maps an inventory Asset to a flat web model and back. FromAsset, which the constructor also
 * runs, copies fields and turns absent related objects into empty strings. It also resolves type
 * names through the cache and the inventory service, and computes permission, lock and audit
 * flags. ToAsset writes edits back, turning empty strings into null values or absent related
 * objects. It applies the asset type after the other fields and looks up the user, in its own
 * database session, only when the user changed. The constructor also gives each instance a new
 * Guid and an InstanceId that is the asset id, or a negative temporary id for an unsaved asset.
 */
using System;
using System.ComponentModel.DataAnnotations;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Utility.Common;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.Inventory;
using TrackIt.Business.Administration;
using TrackIt.Business.Cache;

namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    /// <summary>
    ///     Model used to represent a simplified asset data transfer object
    /// </summary>
    public class AssetDTO : BaseDTO
    {
        #region Constants

        /// <summary>
        /// Compared with the asset type's SystemAssetTypeId to set IsComputer, which decides
        /// whether IsScheduledAuditEligible is copied in either direction.
        /// </summary>
        private const int ComputerSystemAssetTypeId = 2;

        #endregion

        #region Properties

        public Guid Guid { get; set; }
        /// <summary>
        /// Equals Id for saved assets. For unsaved assets it is a temporary id from
        /// TemporaryIdGenerator, which yields -1, -2 and so on, one per call.
        /// </summary>
        public int InstanceId { get; set; }

        public int Id { get; set; }

        public string Identifier { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Holds the asset type id. ToAsset compares it with asset.Type.Id to decide whether to
        /// replace the type.
        /// </summary>
        public int Type { get; set; }
        public string SystemType { get; private set; }
        public string TypeName { get; private set; }
        public string TypeTitle { get; private set; }
        public int? UserId { get; set; }
        public string Location { get; set; }
        public string Department { get; set; }
        public string DepartmentNumber { get; set; }
        public string UdfText1 { get; set; }
        public string UdfText2 { get; set; }
        public string UdfText3 { get; set; }
        public string UdfText4 { get; set; }
        public string UdfText5 { get; set; }
        public string UdfText6 { get; set; }
        public string ModemNumber { get; set; }
        public string ModemExtension { get; set; }
        public string Network { get; set; }
        public string Description { get; set; }
        public string CompanyAssetUniqueId { get; set; }
        public DateTime? CompanyAssetUniqueIdScanDate { get; set; }

        public int AttachmentCount { get; private set; }
        public bool CanChangeSystemAssetType { get; private set; }
        public bool IsComputer { get; set; }
        public bool IsScheduledAuditEligible { get; set; }
        public string LastSavedAssetGraphicFileName { get; set; }
        public bool IsAssetGraphicDirty { get; set; }
        public bool WasLocked { get; private set; }
        public string LockedBy { get; private set; }
        public int State { get; private set; }
        public DateTime? StateDate { get; private set; }
        public string StateSetBy { get; private set; }
        public bool PermitDelete { get; private set; }
        public bool PermitModify { get; private set; }
        public bool IsReadOnly { get; private set; }
        public bool IsAudited { get; private set; }
        
        #endregion

        #region Constructors

        /// <summary>
        ///     Prevent the use of the explicit constructor when possible
        /// </summary>
        public AssetDTO() { }

        /// <summary>
        /// FromAsset runs first. The Guid is new on every construction, so two DTOs built from the
        /// same asset get different Guids.
        /// </summary>
        public AssetDTO(SecurityCredentials credentials, Asset asset, AssetPermission permission)
        {
            FromAsset(credentials, asset, permission);
            Guid = Guid.NewGuid();
            // For example, the first two unsaved assets built get InstanceId -1 and -2, while a
            // saved asset with Id 57 gets 57.
            InstanceId = asset.Id != 0 ? asset.Id : TemporaryIdGenerator.NextId;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Expects the asset to have a Type and at least six asset user-defined fields, because
        /// indexes 0 to 5 are written. Type and user lookups use the given credentials.
        /// </summary>
        public void ToAsset(SecurityCredentials credentials, Asset asset)
        {
            asset.Identifier = Identifier;
            // Empty strings become null, which clears the related value rather than storing an
            // empty name.
            asset.Location = string.IsNullOrEmpty(Location) ? null : new LocationInfo(Location);
            asset.Department = string.IsNullOrEmpty(Department) ? null : new DepartmentInfo(Department);
            asset.DepartmentNumber = string.IsNullOrEmpty(DepartmentNumber) ? null : new DepartmentNumberInfo(DepartmentNumber);
            asset.UserDefinedFields[UserDefinedFieldType.Asset][0].Value = StringUtility.EmptyStringToNull(UdfText1);
            asset.UserDefinedFields[UserDefinedFieldType.Asset][1].Value = StringUtility.EmptyStringToNull(UdfText2);
            asset.UserDefinedFields[UserDefinedFieldType.Asset][2].Value = StringUtility.EmptyStringToNull(UdfText3);
            asset.UserDefinedFields[UserDefinedFieldType.Asset][3].Value = StringUtility.EmptyStringToNull(UdfText4);
            asset.UserDefinedFields[UserDefinedFieldType.Asset][4].Value = StringUtility.EmptyStringToNull(UdfText5);
            asset.UserDefinedFields[UserDefinedFieldType.Asset][5].Value = StringUtility.EmptyStringToNull(UdfText6);
            asset.ModemNumber = ModemNumber;
            asset.ModemExtension = ModemExtension;
            asset.Network = string.IsNullOrEmpty(Network) ? null : new NetworkInfo(Network);
            asset.CompanyAssetUniqueId = StringUtility.EmptyStringToNull(CompanyAssetUniqueId);
            // The scan date is only ever cleared here. A value in the DTO is never copied, so it
            // leaves the asset's date as it is.
            if (!CompanyAssetUniqueIdScanDate.HasValue)
            {
                asset.CompanyAssetUniqueIdScanDate = null;
            }
            asset.Description = StringUtility.NormalizeLineBreaks(StringUtility.EmptyStringToNull(Description));
            // Computed from the asset's type before SetAssetType runs, so it reflects the type as
            // it was at the start of this call.
            IsComputer = asset.Type.SystemAssetTypeId == ComputerSystemAssetTypeId;

            if (IsComputer)
            {
                asset.IsScheduledAuditEligible = IsScheduledAuditEligible;
            }
            
            // AssetType must update last so the SystemAssetType properties will be correct
            SetAssetType(credentials, asset); 
            // Runs after the type update; it may open its own database session.
            SetUserId(credentials, asset);
        }
        
        /// <summary>
        /// Every call reaches the cache and the inventory service, and through
        /// IsAbleToChangeSystemAssetType it opens its own database session.
        /// </summary>
        public void FromAsset(SecurityCredentials credentials, Asset asset, AssetPermission permission)
        {
            Id = asset.Id;
            Identifier = asset.Identifier;
            Name = asset.Name;
            Type = asset.Type.Id;
            using (var cache = CacheFactory.GetInstance(credentials))
            {
                var assetTypes = (AssetTypeCollection)cache.GetEntities(CachedEntityType.AssetTypeEntityType);
                // SystemType is the name of the cached asset type whose id equals the asset's
                // SystemAssetTypeId.
                SystemType = assetTypes.FindAssetTypeById(asset.Type.SystemAssetTypeId).Name;
            }
            TypeName = BuildAssetTypeName(credentials, asset.Type.Id);
            TypeTitle = asset.Type.LocalizedName;
            IsComputer = asset.Type.SystemAssetTypeId == ComputerSystemAssetTypeId;
            if (IsComputer)
            {
                IsScheduledAuditEligible = asset.IsScheduledAuditEligible;
            }
            // A missing user gives a null UserId, which SetUserId later treats as clearing the
            // user.
            UserId = asset.User == null ? (int?) null : asset.User.Id;
            Location = asset.Location != null ? asset.Location.Name : string.Empty;
            Department = asset.Department != null ? asset.Department.Name : string.Empty;
            DepartmentNumber = asset.DepartmentNumber != null ? asset.DepartmentNumber.Number : string.Empty;
            // A null or non-string user-defined value becomes an empty string.
            UdfText1 = asset.UserDefinedFields[UserDefinedFieldType.Asset][0].Value as string ?? string.Empty;
            UdfText2 = asset.UserDefinedFields[UserDefinedFieldType.Asset][1].Value as string ?? string.Empty;
            UdfText3 = asset.UserDefinedFields[UserDefinedFieldType.Asset][2].Value as string ?? string.Empty;
            UdfText4 = asset.UserDefinedFields[UserDefinedFieldType.Asset][3].Value as string ?? string.Empty;
            UdfText5 = asset.UserDefinedFields[UserDefinedFieldType.Asset][4].Value as string ?? string.Empty;
            UdfText6 = asset.UserDefinedFields[UserDefinedFieldType.Asset][5].Value as string ?? string.Empty;
            ModemNumber = asset.ModemNumber;
            ModemExtension = asset.ModemExtension;
            Network = asset.Network != null ? asset.Network.Name : string.Empty;
            CompanyAssetUniqueId = asset.CompanyAssetUniqueId;
            CompanyAssetUniqueIdScanDate = asset.CompanyAssetUniqueIdScanDate;
            Description = asset.Description;
            AttachmentCount = asset.Attachments.Count;
            CanChangeSystemAssetType = IsAbleToChangeSystemAssetType(credentials, asset);

            // Only the first file attachment's name is taken, and it is null when there are none.
            LastSavedAssetGraphicFileName = asset.FileAttachments.Count > 0 ? asset.FileAttachments[0].Name : null;
            
            IsAssetGraphicDirty = false;
            
            WasLocked = asset.WasLocked;
            LockedBy = asset.LockedBy;
            State = (int) asset.State;
            StateDate = asset.StateDate;
            StateSetBy = asset.StateSetBy;

            // An asset is editable when it is new (Id 0), or when it is locked (in this load or
            // already by this user), may be modified and EditAsset is authorized. For example, a
            // saved, locked asset with CanBeModified but without EditAsset authorization is
            // read-only. Without a permission object everything is permitted and editable.
            if (permission != null)
            {
                PermitDelete = permission.CanBeDeleted;
                PermitModify = permission.CanBeModified;
                IsReadOnly = !(asset.Id == 0
                               || (asset.WasLocked || asset.WasAlreadyLockedBySelf) && permission.CanBeModified && IsAuthorizedForExecution(credentials, InventorySecurableOperations.EditAsset));
            }
            else
            {
                PermitDelete = true;
                PermitModify = true;
                IsReadOnly = false;
            }

            // True with two or more audits, or with exactly one audit whose License equals 1. Zero
            // audits give false.
            IsAudited = asset.Audits.Count > 1 || (asset.Audits.Count == 1 && asset.Audits[0].License == 1);
        }

        private string BuildAssetTypeName(SecurityCredentials credentials, int assetTypeId)
        {
            string assetTypeName = "";
            using (var inventoryManager = InventoryFactory.GetInstance(credentials))
            {
                assetTypeName = inventoryManager.BuildAssetTypeName(assetTypeId);
            }
            return assetTypeName;
        }

        private void SetUserId(SecurityCredentials credentials, Asset asset)
        {
            // Nothing changes when the user is the same. A null UserId clears the current user.
            if (asset.User == null || asset.User.Id != UserId)
            {
                if (UserId != null)
                {
                    // The session exists only for this user lookup, and the finally block closes
                    // it even if GetUser throws.
                    var dbSession = DBSession.OpenNew(credentials);
                    try
                    {
                        using (dbSession = dbSession.Connect())
                        using (var administrationManager = AdministrationFactory.GetInstance(credentials))
                        {
                            asset.User = administrationManager.GetUser(dbSession, UserId);
                        }
                    }
                    finally
                    {
                        dbSession.Close();
                    }
                }
                else
                {
                    asset.User = null;
                }
            }
        }

        /// <summary>
        /// Opens, connects and closes its own session on each call, and returns false unless the
        /// inventory service says yes.
        /// </summary>
        private bool IsAbleToChangeSystemAssetType(SecurityCredentials credentials, Asset asset)
        {
            var canChange = false;

            var dbSession = DBSession.OpenNew(credentials);
            try
            {
                using (dbSession.Connect())
                using (var inventoryManager = InventoryFactory.GetInstance(credentials))
                {
                    canChange = inventoryManager.CanChangeSystemAssetType(dbSession, asset);
                }
            }
            finally
            {
                dbSession.Close();
            }

            return canChange;
        }

        private void SetAssetType(SecurityCredentials credentials, Asset asset)
        {
            // Compares asset type ids, not SystemAssetTypeId. The cache is read only when the id
            // differs, and then asset.Type is replaced by the cached info for that id.
            bool wasSystemAssetTypeModified = asset.Type.Id != Type;
            if (wasSystemAssetTypeModified)
            {
                AssetTypeInfoCollection assetTypes;
                using (var cache = CacheFactory.GetInstance(credentials))
                {
                    assetTypes = (AssetTypeInfoCollection)cache.GetEntities(CachedEntityType.AssetTypeInfoEntityType, credentials);

                }
                asset.Type = assetTypes.FindAssetTypeInfoById(Type);
            }
        }

        #endregion
    }
}
