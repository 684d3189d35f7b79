/*
 * Serves the inventory screens' asset actions: batch delete and retire, upload, display and
 * removal of an asset's single graphic, printing assets to an embedded report, queuing audit
 * history for purge, and building a hardware tree for mobile clients. The batch and purge actions
 * read id lists from request parameters, open a database session, hand the work to the Inventory
 * business object, and turn any failure into a JsonActionException with an action-specific error
 * code. The three graphic actions find the asset through Service by guid and work only with its
 * first file attachment. For a temporary file, the storage key is the asset's temporary attachment
 * directory joined with the bare file name. For the tree, BuildMobileHardwareTree loads a layout
 * and a property snapshot and passes them to BuildHardwareTree. BuildTree then recurses through
 * component definitions, and BuildPropertyTree and the small helpers fill in leaves, status
 * labels, icon classes and transfer and promote flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web.Mvc;
using System.IO;
using System.Xml;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Helpers;

using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.Licensing;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Core.Localization;
using TrackIt.Core.SystemNotification;
using TrackIt.Core.SessionManagement;
using TrackIt.Core.ClientSession;
using TrackIt.Core.ServiceManagement;
using TrackIt.Core.Configuration;
using TrackIt.Core.FileStorage;

using TrackIt.Framework.ErrorHandling;

using TrackIt.Business.Inventory;
using TrackIt.Business.Administration;
using TrackIt.Business.ChangeManagement; 
using TrackIt.Business.Cache;
using TrackIt.Business.Library;

using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.Framework.Mvc.Model;
using TrackIt.Application.Web.TrackItWeb.Models.Library;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public partial class InventoryController : TrackItWebController
    {
        #region Delete Asset
        /// <summary>
        /// Deletes a batch of assets. The "assetIds" parameter is JSON and
        /// "transferItemsToUnassignedEquipment" defaults to false when absent. Both are read before
        /// the try block, so a malformed id list surfaces as a plain exception rather than one
        /// tagged with the DeleteAsset error code.
        /// </summary>
        [RequiresDBSession]
        public JsonResult DeleteAssets()
        {
            IdCollection assetIds = new JavaScriptSerializer().Deserialize<IdCollection>(GetRequestParam<string>(Request, "assetIds"));
            bool transferItemsToUnassignedEquipment = GetRequestParam<bool>(Request, "transferItemsToUnassignedEquipment", false);

            try
            {
                // The connected session only lives for this using block; the business call below
                // is given the controller's DatabaseSession property rather than the local
                // variable.
                using (DBSession dbSession = DatabaseSession.Connect())
                {
                    using (TrackIt.Business.Inventory.Inventory inventory = InventoryFactory.GetInstance(this.ClientCredentials))
                    {
                        // The whole id collection goes through one batch call, and its result
                        // object becomes the JSON success payload unchanged.
                        DeleteAssetsResult results = inventory.DeleteAssetsAndHandleAllTrackedItemsInBatch(DatabaseSession, assetIds, transferItemsToUnassignedEquipment);
                        return JsonSuccessResult(results);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from connecting, from the factory or from the batch call itself all
                // reach the client as a JsonActionException carrying DeleteAsset.
                throw new JsonActionException(ex, InventoryWebErrorCode.DeleteAsset);
            }
        }
        #endregion

        #region Retire Asset
        /// <summary>
        /// Mirrors DeleteAssets but also requires a retire date, which is passed to the batch call
        /// together with the ids and the transfer flag.
        /// </summary>
        [RequiresDBSession]
        public JsonResult RetireAssets()
        {
            IdCollection assetIds = new JavaScriptSerializer().Deserialize<IdCollection>(GetRequestParam<string>(Request, "assetIds"));
            var transferItemsToUnassignedEquipment = GetRequestParam<bool>(Request, "transferItemsToUnassignedEquipment", false);
            var retireDateTimeString = GetRequestParam<string>(Request, "retireDateTime");
            // The date arrives as a JSON string and is deserialized into a DateTime. Like the id
            // list, this happens outside the try block, so bad input is not tagged with
            // RetireAsset.
            var retireDateTime = new JavaScriptSerializer().Deserialize<DateTime>(retireDateTimeString);

            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                {
                    using (TrackIt.Business.Inventory.Inventory inventory = InventoryFactory.GetInstance(this.ClientCredentials))
                    {
                        RetireAssetsResult results = inventory.RetireAssetsAndHandleAllTrackedItemsInBatch(DatabaseSession, assetIds, retireDateTime, transferItemsToUnassignedEquipment);
                        return JsonSuccessResult(results);
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.RetireAsset);
            }
        }
        #endregion

        #region Asset Graphic
        /// <summary>
        /// Add asset graphic action method.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [Compress]
        public ViewResult AddAssetGraphic(Guid guid)
        {
            // The asset is resolved through Service by guid and changed in place below; the
            // repository comes from the asset-attachment factory.
            var asset = Service.GetAsset(guid);
            var rep = BaseAttachmentFactory.GetBaseAttachment(BaseAttachmentType.AssetAttachment).Repository;

            var successList = new StringList();
            var errList = new StringList();

            // Each posted file is handled independently. A failure is logged and its name goes
            // into errList, and the loop then moves on to the next file.
            foreach (string file in Request.Files)
            {
                HttpPostedFileBase hpf = Request.Files[file];

                try
                {
                    // An empty upload is turned into an exception so that it follows the same
                    // log-and-collect path as any other failure.
                    if (hpf.ContentLength == 0)
                    {
                        throw new ArgumentException("Image file size must be greater than 0.");
                    }

                    // Path.GetFileName keeps only the name and extension, so the blob key is
                    // always the temporary directory plus a bare file name.
                    string fileName = Path.GetFileName(hpf.FileName);
                    string blobKey = Path.Combine(AttachmentService.GetTemporaryAttachmentDirectory(guid), fileName);

                    using (var blobHandler = FileStorageFactory.GetInstance())
                    {
                        // The whole input stream is read into memory before the blob is created.
                        blobHandler.Create(new FileContent(TrackItController.ReadFromStream(hpf.InputStream)), rep, blobKey);
                    }

                    // Clearing before adding leaves the asset with exactly one attachment. When
                    // several files succeed, the last one processed is the one kept.
                    asset.FileAttachments.Clear();
                    asset.FileAttachments.Add(new FileAttachment(fileName));

                    successList.Add(fileName);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to store asset image (assetId = {0}, entityGuid = {1}, fileName = {2}, fileSize = {3}).", asset.Id, guid, hpf.FileName, hpf.ContentLength);
                    errList.Add(hpf.FileName);
                }
            }

            // success is always true; the client has to inspect SUCCESSLIST and ERRLIST to learn
            // what happened to each file.
            base.ViewData["response"] = new { success = true, SUCCESSLIST = successList, ERRLIST = errList };

            return View();
        }

        /// <summary>
        /// Retrieve asset graphic action method.
        /// </summary>
        [Compress]
        public ImageResult GetAssetGraphic(Guid guid, bool isTemporaryFile)
        {
            // Returns the bytes of the asset's first attachment as an image, or the blank default
            // image when there is no attachment name or loading fails.
            var asset = Service.GetAsset(guid);

            var fileName = asset.FileAttachments.Count > 0 ? asset.FileAttachments[0].Name : null;
            if (string.IsNullOrEmpty(fileName) == false)
            {
                try
                {
                    byte[] data;

                    // A temporary file is read from blob storage under the temporary key;
                    // otherwise the Inventory object supplies the stored attachment bytes.
                    if (isTemporaryFile)
                    {
                        string blobKey = Path.Combine(AttachmentService.GetTemporaryAttachmentDirectory(guid), fileName);

                        using (var blobHandler = FileStorageFactory.GetInstance())
                        {
                            var blob = blobHandler.Get("AssetRepository", blobKey);
                            data = blob.RawBytes;
                        }
                    }
                    else
                    {
                        using (Business.Inventory.Inventory inventory = InventoryFactory.GetInstance(this.ClientCredentials))
                        {
                            data = inventory.GetFileAttachment(asset, fileName);
                        }
                    }

                    // The MIME type is chosen from the file name rather than from the content.
                    return new ImageResult(data, ImageResult.MimeType(fileName));
                }
                catch (Exception e)
                {
                    // The error is logged and execution falls through to the blank image, so this
                    // action does not report a failure to the caller.
                    Log.Error(e, "Cannot retrieve graphic for asset {0}.", asset.Identifier);
                }
            }

            // Load default image
            return new ImageResult(Url.VersionedContent(BlankImagePath), "image/gif");
        }

        /// <summary>
        /// Removes the asset's first graphic. For a temporary file the blob under the temporary key
        /// is also deleted; for a stored file only the asset's attachment list is cleared here.
        /// </summary>
        public JsonResult DeleteAssetGraphic(Guid guid, bool isTemporaryFile)
        {
            try
            {
                var asset = Service.GetAsset(guid);
                var fileName = asset.FileAttachments.Count > 0 ? asset.FileAttachments[0].Name : null;

                if (string.IsNullOrEmpty(fileName) == false)
                {
                    if (isTemporaryFile)
                    {
                        string blobKey = Path.Combine(AttachmentService.GetTemporaryAttachmentDirectory(guid), fileName);

                        using (var blobHandler = FileStorageFactory.GetInstance())
                        {
                            blobHandler.Delete("AssetRepository", blobKey);
                        }
                    }

                    // Clearing happens in both branches, so the asset ends with no attachments
                    // whenever a name was present.
                    asset.FileAttachments.Clear();
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.DeleteAssetGraphic);
            }

            return JsonSuccessResult();
        }
        #endregion

        #region Printing
        /// <summary>
        /// Renders the selected assets through the "IN_Inv.rpt" report, selecting on
        /// "WORKSTAT.WS_NUM". Any failure becomes error HTML rather than an exception, so the
        /// action always returns content.
        /// </summary>
        [Compress]
        public ContentResult PrintAsset()
        {
            string html;

            IdCollection ids = null;

            try
            {
                // The "ids" parameter is decoded as a JSON list of integers. If decoding fails,
                // ids stays null and that null is what the error report receives.
                ids = new IdCollection(System.Web.Helpers.Json.Decode<System.Collections.Generic.List<int>>(GetRequestParam<string>(Request, "ids")));

                var reportController = new ReportControllerService(this);
                html = reportController.CreateEmbeddedPdfReport("IN_Inv.rpt", "WORKSTAT.WS_NUM", ids);
            }
            catch (Exception ex)
            {
                html = BuildErrorHtmlReport(ex, InventoryWebErrorCode.PrintAsset, ids);
            }

            return Content(html);
        }
        #endregion

        #region Audit History purge

        /// <summary>
        /// Adds a selection of assets to the audit history purge queue
        /// </summary>
        [RequiresDBSession]
        public JsonResult PurgeAuditHistory(PurgeAuditHistoryScope purgeScope)
        {
            // The outer try converts every failure into a JsonActionException with
            // PurgeAuditHistory; the inner finally closes DatabaseSession on every path, including
            // the success return.
            try
            {
                try
                {
                    int purgeCount;
                    using (var inventory = InventoryFactory.GetInstance(this.ClientCredentials))
                    {
                        using (var databaseSession = DatabaseSession.Connect())
                        {
                            // AllMatchingCriteria queues all assets through a dedicated call;
                            // every other scope first resolves explicit ids through GetAssetIds.
                            if (purgeScope == PurgeAuditHistoryScope.AllMatchingCriteria)
                            {
                                purgeCount = inventory.AddAllAssetsToAuditHistoryPurgeQueue(DatabaseSession);
                            }
                            else
                            {
                                var assetIds = GetAssetIds(DatabaseSession, purgeScope);
                                purgeCount = inventory.AddAssetsToAuditHistoryPurgeQueue(DatabaseSession, assetIds);
                            }

                            // The monitor cycle is only requested when at least one asset was
                            // queued. RequestAssetMonitorCycle catches its own errors, so a failed
                            // request never fails the purge response.
                            if (purgeCount > 0)
                            {
                                //Requests a asset monitor cycle (in case cycle is not already running)
                                RequestAssetMonitorCycle();
                            }

                            return JsonSuccessResult(new { AssetsRequestedForPurge = purgeCount });
                        }
                    }
                }
                finally
                {
                    if (DatabaseSession != null) { DatabaseSession.Close(); }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.PurgeAuditHistory);
            }
        }

        /// <summary>
        /// Returns a selection of asset ids based on scope
        /// </summary>
        private IdCollection GetAssetIds(DBSession session, PurgeAuditHistoryScope purgeScope)
        {
            // Maps a purge scope to ids. RowsSelected reads the JSON "ids" parameter;
            // AllOnGridView rebuilds grid parameters from the request and collects every record id
            // of the named grid view. AllMatchingCriteria returns the empty collection, and any
            // other value throws NotSupportedException.
            var assetIds = new IdCollection();

            switch (purgeScope)
            {
                case PurgeAuditHistoryScope.RowsSelected:
                    assetIds = new JavaScriptSerializer().Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids"));
                    break;
                case PurgeAuditHistoryScope.AllOnGridView:
                    var service = new GridControllerBaseService(this);
                    var gridParams = GridParams.Create(Request);
                    var gridView = service.FindGridView(session, gridParams.GridViewName);
                    assetIds = service.GetAllRecordIds(gridView, gridParams);
                    break;
                case PurgeAuditHistoryScope.AllMatchingCriteria:
                    break;
                default:
                    throw new NotSupportedException();
            }

            return assetIds;
        }

        /// <summary>
        /// Requests a monitor cycle in for the asset monitor
        /// </summary>
        private void RequestAssetMonitorCycle()
        {
            try
            {
                using (var monitor = ServiceManagementFactory.GetInstance(this.ClientCredentials))
                {
                    // Any status other than Success is logged as a forced warning. Exceptions are
                    // logged and swallowed, so the caller never sees them.
                    var cycleResult = monitor.BeginMonitoringCycle(ServicesNames.AssetMonitor);

                    if (cycleResult != MonitorCycleBeginStatus.Success) //Success is not an error condition
                    {
                        Log.WarnForce("AssetMonitor cycle was requested but failed to start. Reason: {0}", cycleResult);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WarnForce((LoggingCategory)null, ex, "AssetMonitor cycle request failed!");
            }
        }

        #endregion

        #region Mobile
        /// <summary>
        /// Looks up a product by name and type and creates it only when the lookup throws
        /// ObjectNotFoundException. It uses its own freshly opened session, independent of the
        /// controller's DatabaseSession, and closes it in the finally block.
        /// </summary>
        private void EnsureProductExists(string productName, string productType)
        {
            var session = DBSession.OpenNew(ClientCredentials);
            try
            {
                using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    using (var connectedSession = session.Connect())
                    {
                        try
                        {
                            inventory.GetProduct(session, productName, productType);
                        }
                        catch (ObjectNotFoundException)
                        {
                            // not found then persist
                            var product = new Product();
                            product.SummaryInfo.Name = productName;
                            using (var cache = CacheFactory.GetInstance(this.ClientCredentials))
                            {
                                var types = (ProductTypeInfoCollection)cache.GetEntities(CachedEntityType.ProductTypeInfoEntityType);
                                // The product type is taken from the cached type list by name.
                                // When the cache has no entry, a new ProductTypeInfo with that
                                // name is attached to the product instead.
                                var type = types[productType];
                                if (type == null)
                                {
                                    type = new ProductTypeInfo();
                                    type.Name = productType;
                                }

                                product.SummaryInfo.Type = type;
                            }

                            inventory.PersistProduct(session, product);

                            // Changes are saved only on the creation path; an existing product
                            // leaves the session untouched.
                            session.SaveChanges();
                        }
                    }
                }
            }
            finally
            {
                if (session != null) { session.Close(); }
            }
        }

        /// <summary>
        /// A layout path with no matching element counts as visible; an element that does exist is
        /// visible only when its Display attribute is exactly "1". For example, a layout lacking
        /// "XtraTreeListView/Memory" shows Memory.
        /// </summary>
        private static bool IsTreeItemVisible(XmlDocument layout, string xPath)
        {
            var selectedTreeItem = layout.SelectSingleNode(xPath) as XmlElement;
            return selectedTreeItem == null || selectedTreeItem.GetAttribute("Display") == "1";
        }

        /// <summary>
        /// Treats the status as flags and adds the localized label of each flag that is set, always
        /// in the order Deleted, Added, Updated, NonModified. The labels are joined with commas and
        /// no spaces, so Added together with Updated yields two labels, and a status matching no
        /// flag yields an empty string.
        /// </summary>
        private string ChangeStatusToString(ChangeStatus changeStatus)
        {
            List<string> labels = new List<string>();
            if ((changeStatus & ChangeStatus.Deleted) == ChangeStatus.Deleted)
            {
                labels.Add(Localizer.GetLabelLocalized(597));
            }
            if ((changeStatus & ChangeStatus.Added) == ChangeStatus.Added)
            {
                labels.Add(Localizer.GetLabelLocalized(598));
            }
            if ((changeStatus & ChangeStatus.Updated) == ChangeStatus.Updated)
            {
                labels.Add(Localizer.GetLabelLocalized(599));
            }
            if ((changeStatus & ChangeStatus.NonModified) == ChangeStatus.NonModified)
            {
                labels.Add(Localizer.GetLabelLocalized(600));
            }
            return string.Join(",", labels.ToArray());
        }

        /// <summary>
        /// Returns the first value in the item whose definition is marked as the component key, or
        /// null when no value carries that mark.
        /// </summary>
        private PropertyValue GetCategoryKeyPropertyValue(PropertyCategoryItem pci)
        {
            PropertyValue keyValue = null;
            foreach (PropertyValue pv in pci)
            {
                if (pv.AssetPropertyDefinition.IsPropertyComponentDefinitionKey)
                {
                    keyValue = pv;
                    break;
                }
            }
            return keyValue;
        }

        /// <summary>
        /// The name is lowercased before comparison, and a null name throws on ToLower. A match
        /// against one of the listed constants gives "hd-tree-" plus the lowercased name; anything
        /// else gives "hd-tree-default".
        /// </summary>
        private static string GetNodeIconCls(string assetComponentName)
        {
            var componentName = assetComponentName.ToLower();

            string nodeIconCls;
            switch (componentName)
            {
                case Type_Computer:
                case Type_CPU:
                case Type_Drive:
                case Type_GameController:
                case Type_HotFix:
                case Type_Imaging:
                case Type_IPAddress:
                case Type_Keyboard:
                case Type_MACAddress:
                case Type_Memory:
                case Type_MemoryDevice:
                case Type_Modem:
                case Type_Monitor:
                case Type_Mouse:
                case Type_Network:
                case Type_NIC:
                case Type_Novell:
                case Type_OperatingSystem:
                case Type_Other:
                case Type_PhysicalDrive:
                case Type_Port:
                case Type_Printer:
                case Type_SoundCard:
                case Type_USB:
                case Type_VideoCard:
                    nodeIconCls = "hd-tree-" + componentName;
                    break;
                default:
                    nodeIconCls = "hd-tree-default";
                    break;
            }
            return nodeIconCls;
        }

        /// <summary>
        /// The tree view name is the name of the asset's system asset type, and the snapshot comes
        /// from the asset's first audit, Audits[0].
        /// </summary>
        private JsonResult BuildMobileHardwareTree(DBSession dbSession, Business.Inventory.Inventory inventory, TrackIt.Core.BOM.Inventory.Asset asset)
        {
            using (Administration administration = AdministrationFactory.GetInstance(this.ClientCredentials))
            {
                // gets systemAssetType of the asset
                string treeViewName = CachedAssetTypes.FindAssetTypeById(asset.Type.SystemAssetTypeId).Name;
                GridView layout = administration.GetDefaultHardwareTreeView(dbSession, treeViewName);
                PropertySnapShot propertySnapShot = inventory.GetPropertySnapShot(dbSession, asset.Audits[0]);
                HardwareTreeNode rootNode = BuildHardwareTree(asset, layout, inventory, propertySnapShot);
                MovePropertiesIntoPropertyNodes(rootNode);

                // Only the root's data is serialized, and GET is explicitly allowed for this JSON
                // result.
                var result = Json(new { success = true, root = rootNode.data });
                result.JsonRequestBehavior = JsonRequestBehavior.AllowGet;
                return result;
            }
        }

        private HardwareTreeNode BuildHardwareTree(
            Asset asset,
            GridView hardwareTreeView,
            Business.Inventory.Inventory inventory,
            PropertySnapShot propertySnapShot)
        {
            // Loads every component definition for the asset's system type and parses the layout
            // XML that drives visibility. The returned root is an empty holder whose children are
            // the top-level components.
            AssetComponentDefinitionCollection assetComponents = inventory.GetComponentsBySystemAssetTypeId(
                    base.DatabaseSession, asset.Type.SystemAssetTypeId);
            XmlDocument layout = new XmlDocument();
            layout.LoadXml(hardwareTreeView.Layout);
            HardwareTreeNode rootNode = new HardwareTreeNode();
            foreach (AssetComponentDefinition assetComponent in assetComponents)
            {
                // Only parentless definitions start a subtree, at the path "XtraTreeListView/"
                // plus the component name; nested definitions are reached through BuildTree's
                // recursion.
                if (assetComponent.Parent == null) // root
                {
                    string xPath = "XtraTreeListView/" + assetComponent.Name;
                    if (IsTreeItemVisible(layout, xPath))
                    {
                        BuildTree(rootNode, layout, propertySnapShot, assetComponent, xPath);
                    }
                }
            }

            return rootNode;
        }

        private void BuildTree(HardwareTreeNode parentNode, XmlDocument layout, PropertySnapShot propertySnapShot, AssetComponentDefinition assetComponent, string xPath)
        {
            // A component missing from the snapshot produces no node, and none of its child
            // definitions are visited either.
            if (propertySnapShot.ContainsCategory(assetComponent.Name))
            {
                var category = propertySnapShot[assetComponent.Name];
                var iconCls = GetNodeIconCls(assetComponent.Name);
                var node = new HardwareTreeNode
                {
                    name = assetComponent.LocalizedName,
                    status = ChangeStatusToString(category.ChangeStatus),
                    expanded = !assetComponent.Name.Equals(Type_HotFix, StringComparison.OrdinalIgnoreCase),
                    iconCls = iconCls
                };
                parentNode.AddChild(node);
                // componentType is the name of the component definition's own system asset type,
                // used to separate the Other, Printer and MemoryDevice cases.
                string componentType = CachedAssetTypes.FindAssetTypeById(assetComponent.SystemAssetTypeId).Name;
                // The listed components can have several items, so each item becomes its own child
                // node. Other, Printer and MemoryDevice get this treatment only when their own
                // type name differs from the component name.
                if ((assetComponent.Name.Equals(Type_Drive, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_HotFix, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_Port, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_PhysicalDrive, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_USB, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_Other, StringComparison.OrdinalIgnoreCase) == true && componentType.Equals(Type_Other, StringComparison.OrdinalIgnoreCase) == false) ||
                    (assetComponent.Name.Equals(Type_Printer, StringComparison.OrdinalIgnoreCase) == true && componentType.Equals(Type_Printer, StringComparison.OrdinalIgnoreCase) == false) ||
                    (assetComponent.Name.Equals(Type_MemoryDevice, StringComparison.OrdinalIgnoreCase) == true && componentType.Equals(Type_MemoryDevice, StringComparison.OrdinalIgnoreCase) == false) ||
                    (assetComponent.Name.Equals(Type_Monitor, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_NIC, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_MACAddress, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_IPAddress, StringComparison.OrdinalIgnoreCase) == true) ||
                    (assetComponent.Name.Equals(Type_Interface, StringComparison.OrdinalIgnoreCase) == true))
                {
                    // An item is shown only when it has a key value whose SystemAssetTypeId
                    // matches the component's; the key value becomes the item node's name.
                    for (int i = 0; i < category.ItemCount; i++)
                    {
                        var pci = category[i];
                        PropertyValue pv = GetCategoryKeyPropertyValue(pci);
                        if (pv != null && pv.SystemAssetTypeId == assetComponent.SystemAssetTypeId)
                        {
                            var categoryNode = new HardwareTreeNode
                            {
                                name = pv.Value,
                                status = ChangeStatusToString(pci.ChangeStatus),
                                expanded = !assetComponent.Name.Equals(Type_HotFix, StringComparison.OrdinalIgnoreCase),
                                transfer = !string.IsNullOrEmpty(pv.Value) && IsHardwareTransferrable(assetComponent.Name),
                                promote = !string.IsNullOrEmpty(pv.Value) && IsHardwarePromotable(assetComponent.Name),
                                iconCls = iconCls,
                                pv = pv.Id,
                            };
                            node.AddChild(categoryNode);
                            // Every property of the item, the key included, becomes a leaf when
                            // the path built from the component path and the property description
                            // is visible.
                            foreach (var property in pci)
                            {
                                var xPathPropertyDefinition = xPath + "/" + property.AssetPropertyDefinition.Description;
                                if (IsTreeItemVisible(layout, xPathPropertyDefinition))
                                {
                                    var propertyNode = new HardwareTreeItem
                                    {
                                        name = property.AssetPropertyDefinition.LocalizedDescription,
                                        value = GetPropertyValueWithUnit(property),
                                        status = ChangeStatusToString(property.ChangeStatus),
                                        pv = property.Id
                                    };

                                    categoryNode.AddChild(propertyNode);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Single-instance components hang their properties directly on the component
                    // node, with one leaf per property definition added by BuildPropertyTree.
                    foreach (AssetPropertyDefinition assetProperty in assetComponent.AssetPropertyDefinitions)
                    {
                        if (assetProperty.IsPropertyComponentDefinitionKey)
                        {
                            try
                            {
                                // The key definition's value sets the transfer flag, the promote
                                // flag and the pv id on the component node. A failed lookup is
                                // silently ignored and leaves those fields at their defaults.
                                var pv = propertySnapShot[assetProperty.ComponentDefinition.Name][
                                    assetProperty.Description];
                                node.transfer = !string.IsNullOrEmpty(pv.Value) && IsHardwareTransferrable(assetComponent.Name);
                                node.promote = !string.IsNullOrEmpty(pv.Value) && IsHardwarePromotable(assetComponent.Name);
                                node.pv = pv.Id;
                            }
                            catch
                            {
                            }
                        }
                        BuildPropertyTree(node, layout, propertySnapShot, assetProperty, xPath);
                    }
                }
                // Child definitions are visited after either branch, each with its own extended
                // path; a hidden child skips its entire subtree.
                foreach (AssetComponentDefinition subAssetComponent in assetComponent.ComponentDefinitions)
                {
                    var xPathAssetComponentDefinition = xPath + "/" + subAssetComponent.Name;
                    if (IsTreeItemVisible(layout, xPathAssetComponentDefinition))
                    {
                        BuildTree(node, layout, propertySnapShot, subAssetComponent, xPathAssetComponentDefinition);
                    }
                }
            }
        }

        private void BuildPropertyTree(HardwareTreeNode parentNode, XmlDocument layout, PropertySnapShot propertySnapShot, AssetPropertyDefinition propertyDefinition, string xPath)
        {
            try
            {
                // Adds at most one leaf: from the first item in the component's category that has
                // this property with a matching SystemAssetTypeId. The break stops further
                // matches.
                var xPathPropertyDefinition = xPath + "/" + propertyDefinition.Description;
                if (IsTreeItemVisible(layout, xPathPropertyDefinition))
                {
                    var category = propertySnapShot[propertyDefinition.ComponentDefinition.Name];

                    foreach (var pci in category)
                    {
                        if (pci.ContainsProperty(propertyDefinition.Description) == false)
                            continue;
                        var pv = pci[propertyDefinition.Description];
                        if (pv.SystemAssetTypeId == propertyDefinition.ComponentDefinition.SystemAssetTypeId)
                        {
                            var node = new HardwareTreeItem
                            {
                                name = propertyDefinition.LocalizedDescription,
                                value = GetPropertyValueWithUnit(pv),
                                status = ChangeStatusToString(pv.ChangeStatus),
                                pv = pv.Id,
                            };
                            parentNode.AddChild(node);
                            break;
                        }
                    }
                }
            }
            catch
            { }
        }

        private static bool IsHardwareTransferrable(string type)
        {
            // HotFix, Network and IPAddress components cannot be transferred; the comparison
            // ignores case.
            var typesNotTransferrable = new[] { Type_HotFix, Type_Network, Type_IPAddress };
            return !typesNotTransferrable.Contains(type, StringComparer.OrdinalIgnoreCase);
        }

        private static bool IsHardwarePromotable(string type)
        {
            // These six component types are never offered for promotion; all other names, compared
            // case-insensitively, are promotable.
            var typesNotPromotable = new[] { Type_Computer, Type_HotFix, Type_MACAddress, Type_IPAddress, Type_Network, Type_Other };
            return !typesNotPromotable.Contains(type, StringComparer.OrdinalIgnoreCase);
        }
        #endregion
    }
}
