using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using TrackIt.Business.Administration;
using TrackIt.Business.Cache;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Security;

namespace TrackIt.Business.Inventory
{
    /// <summary>
    /// The inventory business service: assets and their tracked items, hardware audits,
    /// installed software, asset types and graphics.
    /// </summary>
    public class Inventory : IDisposable
    {
        /// <summary>The file store folder that asset graphics are kept in, under the asset id.</summary>
        public const string AssetRepository = "AssetRepository";

        /// <summary>The table name the audit trail files asset changes under.</summary>
        public const string AssetTableName = "WORKSTAT";

        private static int _lastTemporaryItemId;

        public Inventory(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Gets the inventory settings.
        /// </summary>
        public static InventoryConfigurationManager ConfigurationManager
        {
            get { return new InventoryConfigurationManager(); }
        }

        #region Assets

        /// <summary>
        /// Gets the asset with its tracked items; throws when it is not stored.
        /// </summary>
        public Asset GetAsset(DBSession session, int id)
        {
            return GetAsset(session, id, false);
        }

        /// <summary>
        /// Gets the asset with its tracked items and, when asked, locks it for the technician;
        /// the asset's WasLocked and LockedBy tell how the lock went.
        /// </summary>
        public Asset GetAsset(DBSession session, int id, bool lockAsset)
        {
            var asset = GetStored<Asset>(session, id);
            LoadItems(session, asset);
            if (lockAsset)
            {
                LockAsset(session, asset);
            }
            return asset;
        }

        /// <summary>
        /// Gets the short form of the asset; throws when it is not stored.
        /// </summary>
        public AssetInfo GetAssetInfo(DBSession session, int id)
        {
            var asset = GetStored<Asset>(session, id);
            return new AssetInfo { Id = asset.Id, Identifier = asset.Identifier, Name = asset.Name };
        }

        public bool LockAsset(DBSession session, Asset asset)
        {
            return session.Lock(asset);
        }

        public bool UnlockAsset(DBSession session, Asset asset)
        {
            return session.Unlock(asset);
        }

        public AssetTypeInfo GetAssetTypeInfo(DBSession session, int assetTypeId)
        {
            var type = GetStored<AssetType>(session, assetTypeId);
            return type.ToAssetTypeInfo();
        }

        /// <summary>
        /// Makes a new, unsaved asset of the type; with initialize set, a computer is made
        /// eligible for scheduled audits.
        /// </summary>
        public Asset BuildAsset(DBSession session, AssetTypeInfo assetTypeInfo, bool initialize)
        {
            var asset = new Asset { Type = assetTypeInfo };
            if (initialize)
            {
                asset.IsScheduledAuditEligible = asset.IsComputer;
            }
            return asset;
        }

        /// <summary>
        /// Stores the asset and its tracked items: deleted items are removed, new ones stored.
        /// The changed fields go to the audit trail. A new asset needs the Add right, a stored one
        /// the Edit right and no other technician's lock; the empty audit a never audited asset
        /// gets when it is first opened is stored without them.
        /// </summary>
        public void PersistAsset(DBSession session, Asset asset)
        {
            bool isNew = asset.Id <= 0;
            Asset stored = null;
            if (!isNew)
            {
                var child = session.OpenChild();
                try
                {
                    using (child.Connect())
                    {
                        stored = child.Get<Asset>(asset.Id);
                    }
                }
                finally
                {
                    child.Close();
                }
            }
            if (stored == null || stored.Audits.Count > 0)
            {
                Authorize(isNew ? InventorySecurableOperations.AddAsset : InventorySecurableOperations.EditAsset);
                var holder = isNew ? null : session.Query<EntityLock>().FirstOrDefault(l => l.EntityName == typeof(Asset).Name && l.EntityId == asset.Id && l.TechnicianId != Credentials.TechnicianId);
                if (holder != null)
                {
                    throw new InventoryException(DataAccessErrorCode.EntityLockError, typeof(Asset).Name, asset.Id, holder.TechnicianName);
                }
            }
            session.Save(asset);
            RecordChanges(session, stored, asset);

            foreach (var item in asset.Items.ToList())
            {
                if (item.IsDeleted)
                {
                    if (item.Id > 0)
                    {
                        session.Delete<Item>(item.Id);
                    }
                    asset.Items.Remove(item);
                    continue;
                }
                item.AssetId = asset.Id;
                item.Asset = asset;
                if (item.Source == ItemSource.Pseudo)
                {
                    item.Source = ItemSource.Manual;
                }
                session.Save(item);
            }
        }

        public AssetPermission GetAssetPermission(DBSession session, int assetId)
        {
            var asset = GetAsset(session, assetId);
            return new AssetPermission
            {
                Id = asset.Id,
                CanBeDeleted = IsAuthorized(InventorySecurableOperations.DeleteAsset),
                CanBeModified = asset.State != AssetStateType.Retired && IsAuthorized(InventorySecurableOperations.EditAsset),
            };
        }

        /// <summary>
        /// Stores copies of the asset (and, when asked, of its tracked items) and gives their ids.
        /// A retired or unsaved asset cannot be copied.
        /// </summary>
        public IdCollection CopyAsset(DBSession session, Asset asset, int numberOfCopies, bool copyItems)
        {
            if (asset.Id <= 0 || asset.State == AssetStateType.Retired)
            {
                throw new InvalidAssetException(InventoryErrorCode.AssetCannotBeCopied, asset.Identifier);
            }
            var ids = new IdCollection();
            for (int i = 1; i <= numberOfCopies; i++)
            {
                var copy = new Asset
                {
                    Identifier = string.Format("{0}-{1}", asset.Identifier, i),
                    Name = asset.Name,
                    Description = asset.Description,
                    Type = asset.Type,
                    User = asset.User,
                    Location = asset.Location,
                    Department = asset.Department,
                    DepartmentNumber = asset.DepartmentNumber,
                    Network = asset.Network,
                    ModemNumber = asset.ModemNumber,
                    ModemExtension = asset.ModemExtension,
                    IsScheduledAuditEligible = asset.IsScheduledAuditEligible,
                };
                for (int f = 0; f < asset.UserDefinedFields[UserDefinedFieldType.Asset].Count; f++)
                {
                    copy.UserDefinedFields[UserDefinedFieldType.Asset][f].Value = asset.UserDefinedFields[UserDefinedFieldType.Asset][f].Value;
                }
                if (copyItems)
                {
                    foreach (var item in asset.GetViewableItems())
                    {
                        var itemCopy = CopyItem(item);
                        itemCopy.Asset = copy;
                        copy.Items.Add(itemCopy);
                    }
                }
                PersistAsset(session, copy);
                ids.Add(copy.Id);
            }
            return ids;
        }

        /// <summary>
        /// Deletes the assets; their tracked items are deleted with them or moved to unassigned
        /// equipment. Assets another technician has open are left alone.
        /// </summary>
        public DeleteAssetsResult DeleteAssetsAndHandleAllTrackedItemsInBatch(DBSession session, IdCollection assetIds, bool transferItemsToUnassignedEquipment)
        {
            Authorize(InventorySecurableOperations.DeleteAsset);
            var result = new DeleteAssetsResult();
            foreach (var id in assetIds)
            {
                var asset = session.Get<Asset>(id);
                if (asset == null)
                {
                    result.NotFoundIds.Add(id);
                    continue;
                }
                if (!session.Lock(asset))
                {
                    result.LockedIds.Add(id);
                    continue;
                }
                session.BeginTransaction();
                try
                {
                    LoadItems(session, asset);
                    result.TransferredItemCount += HandleItemsOfRemovedAsset(session, asset, transferItemsToUnassignedEquipment, true);
                    session.Delete<Asset>(id);
                    RecordEntry(session, id, "WS_ID", InsertUpdateDeleteCodeType.Delete, asset.Identifier, null, DateTime.Now);
                    session.CommitTransaction();
                }
                catch
                {
                    session.RollbackTransaction();
                    throw;
                }
                finally
                {
                    session.Unlock(asset);
                }
                result.DeletedIds.Add(id);
            }
            return result;
        }

        /// <summary>
        /// Marks the assets retired as of the date; their tracked items stay on them or move to
        /// unassigned equipment. Assets another technician has open are left alone.
        /// </summary>
        public RetireAssetsResult RetireAssetsAndHandleAllTrackedItemsInBatch(DBSession session, IdCollection assetIds, DateTime retireDateTime, bool transferItemsToUnassignedEquipment)
        {
            Authorize(InventorySecurableOperations.EditAsset);
            var result = new RetireAssetsResult();
            foreach (var id in assetIds)
            {
                var asset = session.Get<Asset>(id);
                if (asset == null)
                {
                    result.NotFoundIds.Add(id);
                    continue;
                }
                if (asset.State == AssetStateType.Retired)
                {
                    result.AlreadyRetiredIds.Add(id);
                    continue;
                }
                if (!session.Lock(asset))
                {
                    result.LockedIds.Add(id);
                    continue;
                }
                try
                {
                    LoadItems(session, asset);
                    if (transferItemsToUnassignedEquipment)
                    {
                        result.TransferredItemCount += HandleItemsOfRemovedAsset(session, asset, true, false);
                    }
                    asset.State = AssetStateType.Retired;
                    asset.StateDate = retireDateTime;
                    asset.StateSetBy = Credentials.FullName;
                    PersistAsset(session, asset);
                }
                finally
                {
                    session.Unlock(asset);
                }
                result.RetiredIds.Add(id);
            }
            return result;
        }

        /// <summary>
        /// Sets the asset's department to the one named, as the department list has it; a
        /// department number of another department is replaced by the new department's number.
        /// </summary>
        public void UpdateAssetDepartment(DBSession session, Asset asset, DepartmentInfo department, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            asset.Department = FindByName(departments, department == null ? null : department.Name, d => d.Name, department);
            if (asset.Department != null
                && (asset.DepartmentNumber == null || !string.Equals(asset.DepartmentNumber.DepartmentName, asset.Department.Name, StringComparison.OrdinalIgnoreCase)))
            {
                var number = departmentNumbers == null ? null : departmentNumbers.FirstOrDefault(n => string.Equals(n.DepartmentName, asset.Department.Name, StringComparison.OrdinalIgnoreCase));
                if (number != null)
                {
                    asset.DepartmentNumber = number;
                }
            }
        }

        /// <summary>
        /// Sets the asset's department number to the one named, as the number list has it; the
        /// department follows the number's department.
        /// </summary>
        public void UpdateAssetDepartmentNumber(DBSession session, Asset asset, DepartmentNumberInfo departmentNumber, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            asset.DepartmentNumber = FindByName(departmentNumbers, departmentNumber == null ? null : departmentNumber.Number, d => d.Number, departmentNumber);
            if (asset.DepartmentNumber != null && !string.IsNullOrEmpty(asset.DepartmentNumber.DepartmentName))
            {
                asset.Department = FindByName(departments, asset.DepartmentNumber.DepartmentName, d => d.Name, new DepartmentInfo(asset.DepartmentNumber.DepartmentName));
            }
        }

        /// <summary>
        /// Gives the asset to the user (none when null); the asset's location, department and
        /// department number follow those of the user where the user has them.
        /// </summary>
        public void UpdateAssetAssociatedUser(DBSession session, Asset asset, UserInfo newUser, LocationInfoCollection locations, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            if (newUser == null)
            {
                asset.User = null;
                return;
            }
            using (var administration = AdministrationFactory.GetInstance(Credentials))
            {
                asset.User = administration.GetUser(session, newUser.Id);
            }
            if (asset.User.Location != null)
            {
                asset.Location = FindByName(locations, asset.User.Location.Name, l => l.Name, asset.User.Location);
            }
            if (asset.User.Department != null)
            {
                asset.Department = FindByName(departments, asset.User.Department.Name, d => d.Name, asset.User.Department);
            }
            if (asset.User.DepartmentNumber != null)
            {
                asset.DepartmentNumber = FindByName(departmentNumbers, asset.User.DepartmentNumber.Number, d => d.Number, asset.User.DepartmentNumber);
            }
        }

        /// <summary>
        /// Gets whether the asset's system type may still change: not once a real audit of it
        /// is kept.
        /// </summary>
        public bool CanChangeSystemAssetType(DBSession session, Asset asset)
        {
            return !asset.Audits.Any(audit => audit.License == 1);
        }

        /// <summary>
        /// Moves the asset to a type of another system type: the audit values of the old system
        /// type no longer apply and are dropped, and only computers take scheduled audits.
        /// </summary>
        public void ChangeAssetType(DBSession session, Asset asset, AssetType originalAssetType, AssetType newAssetType)
        {
            foreach (var audit in asset.Audits)
            {
                audit.PropertyValues.Clear();
                audit.FileCaptures.Clear();
            }
            if (!asset.IsComputer)
            {
                asset.IsScheduledAuditEligible = false;
            }
        }

        /// <summary>
        /// Gets a short HTML summary of the asset.
        /// </summary>
        public string GetAssetPreview(DBSession session, int id, bool isComputer)
        {
            var asset = GetAsset(session, id);
            var html = new StringBuilder();
            html.Append("<table class=\"asset-preview\">");
            AppendPreviewRow(html, "Identifier", asset.Identifier);
            AppendPreviewRow(html, "Type", asset.Type == null ? null : asset.Type.LocalizedName);
            AppendPreviewRow(html, "User", asset.User == null ? null : asset.User.FullName);
            AppendPreviewRow(html, "Location", asset.Location == null ? null : asset.Location.Name);
            AppendPreviewRow(html, "Department", asset.Department == null ? null : asset.Department.Name);
            if (isComputer)
            {
                AppendPreviewRow(html, "Network", asset.Network == null ? null : asset.Network.Name);
                AppendPreviewRow(html, "Last audit", asset.Audits.Max(a => a.AuditDate)?.ToString("g"));
            }
            AppendPreviewRow(html, "Tracked items", asset.GetViewableItems().Count.ToString());
            AppendPreviewRow(html, "Description", asset.Description);
            html.Append("</table>");
            return html.ToString();
        }

        /// <summary>
        /// Gets the audit trail of the asset, oldest first.
        /// </summary>
        public List<AutoLogEntry> GetAllAssetAutoLogEntries(DBSession session, int assetId)
        {
            return session.Query<AutoLogEntry>()
                .Where(e => e.PkValue == assetId && e.Identifier != null && e.Identifier.PkTableName == AssetTableName)
                .OrderBy(e => e.Id)
                .ToList();
        }

        /// <summary>
        /// Gets the graphic of the asset kept in the file store.
        /// </summary>
        public byte[] GetFileAttachment(Asset asset, string fileName)
        {
            using (var fileStorage = FileStorageFactory.GetInstance())
            {
                return fileStorage.Get(AssetRepository, asset.Id.ToString()).RawBytes;
            }
        }

        public void DeleteFileAttachment(Asset asset, string fileName)
        {
            using (var fileStorage = FileStorageFactory.GetInstance())
            {
                fileStorage.Delete(AssetRepository, asset.Id.ToString());
            }
        }

        #endregion

        #region Asset types

        /// <summary>
        /// Gets the system asset types, each with its tree of child types.
        /// </summary>
        public AssetTypeCollection GetRootAssetTypes(DBSession session)
        {
            return BuildAssetTypeTree(session.Query<AssetType>());
        }

        /// <summary>
        /// Builds the trees of the types: children under their parents, each type knowing its
        /// system type; gives the roots.
        /// </summary>
        public static AssetTypeCollection BuildAssetTypeTree(IEnumerable<AssetType> types)
        {
            var all = types.ToList();
            foreach (var type in all)
            {
                type.AssetTypes = new AssetTypeCollection(all.Where(t => t.ParentId == type.Id && t.Id != type.Id));
            }
            foreach (var type in all)
            {
                type.SystemAssetType = all.FirstOrDefault(t => t.Id == type.SystemAssetTypeId) ?? type;
            }
            return new AssetTypeCollection(all.Where(t => t.ParentId == 0));
        }

        /// <summary>
        /// Gets the type's name with those of its parent types, from the system type down, as
        /// "Computer/Laptop".
        /// </summary>
        public string BuildAssetTypeName(int assetTypeId)
        {
            AssetTypeCollection types;
            using (var cache = CacheFactory.GetInstance(Credentials))
            {
                types = (AssetTypeCollection)cache.GetEntities(CachedEntityType.AssetTypeEntityType);
            }
            var names = new List<string>();
            var type = types.FindAssetTypeById(assetTypeId);
            while (type != null)
            {
                names.Insert(0, type.LocalizedName);
                type = type.ParentId == 0 ? null : types.FindAssetTypeById(type.ParentId);
            }
            return string.Join("/", names);
        }

        #endregion

        #region Tracked items

        public Item GetItem(DBSession session, int id)
        {
            return GetStored<Item>(session, id);
        }

        /// <summary>
        /// Makes a new tracked item of the product on the asset; it is stored when the asset is.
        /// </summary>
        public Item CreateItemFromProduct(DBSession session, Asset asset, Product product)
        {
            var item = new Item
            {
                Id = NextTemporaryItemId(),
                AssetId = asset.Id,
                Asset = asset,
                Source = ItemSource.Pseudo,
            };
            SetProduct(item, product);
            asset.Items.Add(item);
            return item;
        }

        public void SoftDeleteItem(Item item)
        {
            item.IsDeleted = true;
        }

        public void RestoreDeletedItem(Item item)
        {
            item.IsDeleted = false;
        }

        /// <summary>
        /// Makes a new asset of the type from the tracked item and removes the item from its asset.
        /// </summary>
        public Asset PromoteItemToAsset(DBSession session, Item item, AssetType type)
        {
            var asset = new Asset
            {
                Type = type.ToAssetTypeInfo(),
                Identifier = string.IsNullOrEmpty(item.SerialNumber) ? item.ProductInfo.Product : item.SerialNumber,
                Name = item.ProductInfo.Product,
                Description = item.Note,
            };
            if (item.Asset != null)
            {
                asset.User = item.Asset.User;
                asset.Location = item.Asset.Location;
                asset.Department = item.Asset.Department;
                asset.DepartmentNumber = item.Asset.DepartmentNumber;
            }
            asset.IsScheduledAuditEligible = asset.IsComputer;
            PersistAsset(session, asset);
            RemoveStoredItem(session, item);
            return asset;
        }

        /// <summary>
        /// Moves the tracked item off its asset to unassigned equipment.
        /// </summary>
        public void TransferItemToUnassigned(DBSession session, Item item)
        {
            MoveItem(session, item, null);
        }

        public void TransferItemToAsset(DBSession session, Item item, Asset asset)
        {
            MoveItem(session, item, asset);
        }

        /// <summary>
        /// Gets the stored tracked items with the serial number.
        /// </summary>
        public ItemCollection FindItemsBySerialNumber(DBSession session, string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return new ItemCollection();
            }
            return new ItemCollection(session.Query<Item>().Where(i => string.Equals(i.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase)));
        }

        public int GetItemCountForAssets(DBSession session, IdCollection assetIds)
        {
            return session.Query<Item>().Count(i => i.AssetId > 0 && assetIds.Contains(i.AssetId));
        }

        #endregion

        #region Products

        public Product GetProduct(DBSession session, int id)
        {
            return GetStored<Product>(session, id);
        }

        /// <summary>
        /// Gets the product with the name and type name, ignoring case; throws when there is none.
        /// </summary>
        public Product GetProduct(DBSession session, string productName, string productType)
        {
            var product = session.Query<Product>().FirstOrDefault(p =>
                string.Equals(p.SummaryInfo.Name, productName, StringComparison.OrdinalIgnoreCase)
                && p.SummaryInfo.Type != null
                && string.Equals(p.SummaryInfo.Type.Name, productType, StringComparison.OrdinalIgnoreCase));
            if (product == null)
            {
                throw new ObjectNotFoundException("Product", 0);
            }
            return product;
        }

        /// <summary>
        /// Stores the product, and its type first when the type is new.
        /// </summary>
        public void PersistProduct(DBSession session, Product product)
        {
            if (product.SummaryInfo.Type != null && product.SummaryInfo.Type.Id <= 0)
            {
                session.Save(product.SummaryInfo.Type);
                using (var cache = CacheFactory.GetInstance(Credentials))
                {
                    cache.SetRefreshCacheFlag(CachedEntityType.ProductTypeInfoEntityType, true);
                }
            }
            session.Save(product);
        }

        #endregion

        #region Hardware

        /// <summary>
        /// Gets the hardware components audits of the system asset type report, each with its
        /// properties and child components.
        /// </summary>
        public AssetComponentDefinitionCollection GetComponentsBySystemAssetTypeId(DBSession session, int systemAssetTypeId)
        {
            var components = session.Query<AssetComponentDefinition>();
            var properties = session.Query<AssetPropertyDefinition>();
            foreach (var component in components)
            {
                component.ComponentDefinitions = new AssetComponentDefinitionCollection(
                    components.Where(c => c.Parent != null && c.Parent.Id == component.Id));
                component.AssetPropertyDefinitions = new AssetPropertyDefinitionCollection();
                component.AssetPropertyDefinitions.AddRange(properties.Where(p => p.ComponentDefinition != null && p.ComponentDefinition.Id == component.Id));
            }
            var result = new AssetComponentDefinitionCollection();
            foreach (var root in components.Where(c => c.Parent == null && c.SystemAssetTypeId == systemAssetTypeId))
            {
                AddComponentTree(result, root);
            }
            return result;
        }

        public PropertySnapShot GetPropertySnapShot(DBSession session, Audit audit)
        {
            return new PropertySnapShot(audit.PropertyValues);
        }

        /// <summary>
        /// Gets the audit's value to edit; the change is stored when the asset is saved.
        /// </summary>
        public PropertyValue GetPropertyValueForEdit(DBSession session, Audit audit, int propertyValueId)
        {
            return audit.PropertyValues.Single(p => p.Id == propertyValueId);
        }

        /// <summary>
        /// Gets the name of the product a hardware component instance is: its key value.
        /// </summary>
        public string GetProductNameForComponent(PropertyValue propertyValue)
        {
            return propertyValue.Value;
        }

        /// <summary>
        /// Makes a tracked item on the asset from an audited component; it is stored when the
        /// asset is.
        /// </summary>
        public Item TransferHardwareToItem(DBSession session, Asset asset, AssetPropertyDefinition propertyDefinition, string value)
        {
            var item = BuildHardwareItem(session, asset, propertyDefinition, value);
            item.Id = NextTemporaryItemId();
            asset.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Stores a tracked item on the target asset made from a component audited on the asset.
        /// </summary>
        public Item TransferHardwareToItem(DBSession session, Asset asset, Asset target, AssetPropertyDefinition propertyDefinition, string value)
        {
            var item = BuildHardwareItem(session, target, propertyDefinition, value);
            item.Note = string.Format("Audited on {0}", asset.Identifier);
            session.Save(item);
            target.Items.Add(item);
            return item;
        }

        /// <summary>
        /// Stores a new asset of the type for an audited component, placed with the audited asset.
        /// </summary>
        public Asset PromoteHardwareToAsset(DBSession session, Asset asset, AssetPropertyDefinition propertyDefinition, string value, AssetType assetType)
        {
            var target = new Asset
            {
                Type = assetType.ToAssetTypeInfo(),
                Identifier = value,
                Name = value,
                User = asset.User,
                Location = asset.Location,
                Department = asset.Department,
                DepartmentNumber = asset.DepartmentNumber,
            };
            target.IsScheduledAuditEligible = target.IsComputer;
            PersistAsset(session, target);
            return target;
        }

        #endregion

        #region Installed software

        public InstalledSoftware GetInstalledSoftware(DBSession session, int id)
        {
            return GetStored<InstalledSoftware>(session, id);
        }

        public InstalledSoftwareCollection GetInstalledSoftwares(DBSession session, IdCollection ids)
        {
            return new InstalledSoftwareCollection(ids.Select(id => GetInstalledSoftware(session, id)));
        }

        public File GetFile(DBSession session, int id)
        {
            return GetStored<File>(session, id);
        }

        public FileCollection GetFiles(DBSession session, IdCollection ids)
        {
            return new FileCollection(ids.Select(id => GetFile(session, id)));
        }

        public void PersistFile(DBSession session, File file)
        {
            session.Save(file);
        }

        public void PersistInstalledSoftware(DBSession session, InstalledSoftware installedSoftware)
        {
            session.Save(installedSoftware);
        }

        /// <summary>
        /// Gets on how many assets the program is installed; throws when it is not stored.
        /// </summary>
        public InstallationCount GetInstalledSoftwareCount(DBSession session, int id)
        {
            var program = GetInstalledSoftware(session, id);
            return new InstallationCount(program.AssetIds == null ? 0 : program.AssetIds.Count);
        }

        public InstallationCount GetInstalledFileCount(DBSession session, int id)
        {
            var file = GetFile(session, id);
            return new InstallationCount(file.AssetIds == null ? 0 : file.AssetIds.Count);
        }

        /// <summary>
        /// Gets the software titles the program is reconciled to.
        /// </summary>
        public SoftwareTitleCollection FindTitlesForProgram(DBSession session, int programId)
        {
            return new SoftwareTitleCollection(session.Query<SoftwareTitle>().Where(t => t.ProgramIds != null && t.ProgramIds.Contains(programId)));
        }

        public SoftwareTitleCollection FindTitlesForFile(DBSession session, int fileId)
        {
            return new SoftwareTitleCollection(session.Query<SoftwareTitle>().Where(t => t.FileIds != null && t.FileIds.Contains(fileId)));
        }

        #endregion

        #region Audits

        /// <summary>
        /// Adds an audit with no values to the asset, so that its hardware can be edited by hand.
        /// </summary>
        public void CreateEmptyAudit(DBSession session, Asset asset)
        {
            asset.Audits.Add(new Audit
            {
                Id = asset.Audits.Count == 0 ? 1 : asset.Audits.Max(a => a.Id) + 1,
                License = 0,
            });
        }

        public int GetAuditCount(DBSession session, Asset asset)
        {
            return asset.Audits.Count;
        }

        public AuditQueue GetAuditQueue(DBSession session, int id)
        {
            return GetStored<AuditQueue>(session, id);
        }

        /// <summary>
        /// Queues the stored assets among the ids for their audit history to be purged; gives
        /// how many were queued.
        /// </summary>
        public int AddAssetsToAuditHistoryPurgeQueue(DBSession session, IdCollection assetIds)
        {
            int count = 0;
            foreach (var id in assetIds.Distinct())
            {
                if (session.Get<Asset>(id) != null)
                {
                    QueueAuditHistoryPurge(session, id);
                    count++;
                }
            }
            return count;
        }

        public int AddAllAssetsToAuditHistoryPurgeQueue(DBSession session)
        {
            var assets = session.Query<Asset>();
            foreach (var asset in assets)
            {
                QueueAuditHistoryPurge(session, asset.Id);
            }
            return assets.Count;
        }

        #endregion

        public void Dispose()
        {
        }

        #region Private

        private bool IsAuthorized(SecurableOperation operation)
        {
            return UserSecurity.IsAuthorized(Credentials, operation, SecurableOperationPermission.Execute);
        }

        private void Authorize(SecurableOperation operation)
        {
            if (!IsAuthorized(operation))
            {
                throw new AuthorizationException();
            }
        }

        /// <summary>
        /// Gets the stored object of the type with the id; throws when there is none.
        /// </summary>
        private static T GetStored<T>(DBSession session, int id) where T : class, IBOMObject
        {
            var entity = session.Get<T>(id);
            if (entity == null)
            {
                throw new ObjectNotFoundException(typeof(T).Name, id);
            }
            return entity;
        }

        private void LoadItems(DBSession session, Asset asset)
        {
            if (asset.ItemsLoaded || asset.Id <= 0)
            {
                return;
            }
            var items = session.Query<Item>().Where(i => i.AssetId == asset.Id).ToList();
            foreach (var item in items)
            {
                item.Asset = asset;
            }
            asset.Items = new ItemCollection(items.Concat(asset.Items.Where(i => i.Id <= 0)));
            asset.ItemsLoaded = true;
        }

        private int HandleItemsOfRemovedAsset(DBSession session, Asset asset, bool transferToUnassigned, bool deleteOthers)
        {
            int transferred = 0;
            foreach (var item in asset.Items.Where(i => i.Id > 0).ToList())
            {
                if (transferToUnassigned)
                {
                    item.AssetId = 0;
                    item.Asset = null;
                    session.Save(item);
                    asset.Items.Remove(item);
                    transferred++;
                }
                else if (deleteOthers)
                {
                    session.Delete<Item>(item.Id);
                }
            }
            return transferred;
        }

        private void MoveItem(DBSession session, Item item, Asset target)
        {
            if (item.Asset != null)
            {
                item.Asset.Items.Remove(item);
            }
            var stored = item.Id > 0 ? session.Get<Item>(item.Id) : null;
            if (stored == null)
            {
                stored = item;
                stored.Id = 0;
                if (stored.Source == ItemSource.Pseudo)
                {
                    stored.Source = ItemSource.Manual;
                }
            }
            stored.AssetId = target == null ? 0 : target.Id;
            stored.Asset = target;
            session.Save(stored);
            if (target != null && !target.Items.Contains(stored))
            {
                target.Items.Add(stored);
            }
        }

        private void RemoveStoredItem(DBSession session, Item item)
        {
            if (item.Asset != null)
            {
                item.Asset.Items.Remove(item);
            }
            if (item.Id > 0)
            {
                session.Delete<Item>(item.Id);
            }
        }

        private Item BuildHardwareItem(DBSession session, Asset asset, AssetPropertyDefinition propertyDefinition, string value)
        {
            var item = new Item
            {
                AssetId = asset.Id,
                Asset = asset,
                Source = ItemSource.Audit,
                KeyValue = value,
            };
            var typeName = propertyDefinition.ComponentDefinition == null ? null : propertyDefinition.ComponentDefinition.LocalizedName;
            try
            {
                SetProduct(item, GetProduct(session, value, typeName));
            }
            catch (ObjectNotFoundException)
            {
                item.ProductInfo.Product = value;
                item.ProductInfo.ProductType = typeName;
            }
            return item;
        }

        private static void SetProduct(Item item, Product product)
        {
            item.ProductInfo.ProductId = product.Id;
            item.ProductInfo.Product = product.SummaryInfo.Name;
            item.ProductInfo.ProductType = product.SummaryInfo.Type == null ? null : product.SummaryInfo.Type.Name;
            item.ProductInfo.Manufacturer = product.SummaryInfo.Manufacturer;
            item.ProductInfo.PartNumber = product.SummaryInfo.PartNumber;
        }

        private static Item CopyItem(Item item)
        {
            var copy = new Item
            {
                Source = ItemSource.Manual,
                KeyValue = item.KeyValue,
                InstalledUser = item.InstalledUser,
                InstalledDate = item.InstalledDate,
                Note = item.Note,
                PurchaseVendor = item.PurchaseVendor,
                LeaseVendor = item.LeaseVendor,
                WarrantyExpirationDate = item.WarrantyExpirationDate,
            };
            copy.ProductInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<ItemProductInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(item.ProductInfo));
            copy.PurchaseInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<PurchaseInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(item.PurchaseInfo));
            copy.LeaseInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<LeaseInfo>(Newtonsoft.Json.JsonConvert.SerializeObject(item.LeaseInfo));
            return copy;
        }

        private static void AddComponentTree(AssetComponentDefinitionCollection result, AssetComponentDefinition component)
        {
            result.Add(component);
            foreach (var child in component.ComponentDefinitions)
            {
                AddComponentTree(result, child);
            }
        }

        private static T FindByName<T>(IEnumerable<T> list, string name, Func<T, string> nameOf, T fallback) where T : class
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            var found = list == null ? null : list.FirstOrDefault(x => string.Equals(nameOf(x), name, StringComparison.OrdinalIgnoreCase));
            return found ?? fallback;
        }

        private void QueueAuditHistoryPurge(DBSession session, int assetId)
        {
            session.Save(new AuditQueue
            {
                AssetId = assetId,
                RequestType = "PurgeAuditHistory",
                QueuedDate = DateTime.Now,
                ExtendedInfo = string.Format("Audit history purge of asset {0} requested by {1}.", assetId, Credentials.FullName),
            });
        }

        private static void AppendPreviewRow(StringBuilder html, string label, string value)
        {
            html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>", HttpUtility.HtmlEncode(label), HttpUtility.HtmlEncode(value ?? string.Empty));
        }

        private static int NextTemporaryItemId()
        {
            return System.Threading.Interlocked.Decrement(ref _lastTemporaryItemId);
        }

        /// <summary>
        /// Files the changed general fields of the asset in the audit trail: all set fields of a
        /// new asset, the fields that differ from the stored one otherwise.
        /// </summary>
        private void RecordChanges(DBSession session, Asset stored, Asset asset)
        {
            var now = DateTime.Now;
            var before = stored == null ? new Dictionary<string, string>() : AuditedFields(stored);
            var after = AuditedFields(asset);
            foreach (var field in after)
            {
                string old;
                before.TryGetValue(field.Key, out old);
                if (stored == null)
                {
                    if (!string.IsNullOrEmpty(field.Value))
                    {
                        RecordEntry(session, asset.Id, field.Key, InsertUpdateDeleteCodeType.Insert, null, field.Value, now);
                    }
                }
                else if ((old ?? string.Empty) != (field.Value ?? string.Empty))
                {
                    RecordEntry(session, asset.Id, field.Key, InsertUpdateDeleteCodeType.Update, old, field.Value, now);
                }
            }
        }

        private static Dictionary<string, string> AuditedFields(Asset asset)
        {
            var fields = new Dictionary<string, string>
            {
                { "WS_ID", asset.Identifier },
                { "WS_NAME", asset.Name },
                { "WS_TYPE", asset.Type == null ? null : asset.Type.LocalizedName },
                { "WS_USER", asset.User == null ? null : asset.User.FullName },
                { "WS_LOCATION", asset.Location == null ? null : asset.Location.Name },
                { "WS_DEPT", asset.Department == null ? null : asset.Department.Name },
                { "WS_DEPTNUM", asset.DepartmentNumber == null ? null : asset.DepartmentNumber.Number },
                { "WS_NETWORK", asset.Network == null ? null : asset.Network.Name },
                { "WS_MODEM", asset.ModemNumber },
                { "WS_MODEMEXT", asset.ModemExtension },
                { "WS_STATE", asset.State.ToString() },
                { "WS_NOTE", asset.Description },
            };
            var udfs = asset.UserDefinedFields[UserDefinedFieldType.Asset];
            for (int i = 0; i < udfs.Count; i++)
            {
                fields["WS_UDF" + (i + 1)] = udfs[i].Value as string;
            }
            return fields;
        }

        private void RecordEntry(DBSession session, int assetId, string column, InsertUpdateDeleteCodeType code, string oldValue, string newValue, DateTime changeDate)
        {
            session.Save(new AutoLogEntry
            {
                Identifier = new AutoLogIdentifier { TableName = AssetTableName, ColumnName = column, PkTableName = AssetTableName },
                PkValue = assetId,
                ActivitySystemResourceId = session.AutoLogActivityId,
                InsertUpdateDeleteCode = code,
                DbChangeLogDataType = column == "WS_NOTE" ? DbChangeLogDataType.Text : DbChangeLogDataType.NVarChar,
                TechnicianName = Credentials.FullName,
                ChangeDate = changeDate,
                StringValueOld = column == "WS_NOTE" ? null : oldValue,
                StringValueNew = column == "WS_NOTE" ? null : newValue,
                TextValueOld = column == "WS_NOTE" ? oldValue : null,
                TextValueNew = column == "WS_NOTE" ? newValue : null,
            });
        }

        #endregion
    }
}
