/*
 * Serves JSON and plain-content actions for three areas: the tracked items inside an asset,
 * workstation audits with their merge requests, and hardware tree views. Many actions first fetch
 * the asset with Service.GetAsset(guid). Where data must be written, they open a database session
 * and an Inventory service in nested using blocks, make the change, and call
 * DatabaseSession.SaveChanges before returning. Merge actions create a ServiceManagement instance
 * per call and return only ids or progress fields; the id from AuditWorkstations or MergeAuditData
 * is what the progress, stop and log actions take. JSON actions rethrow failures as
 * JsonActionException with an error code, while ContentResult actions render them as an HTML error
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models;
using TrackIt.Application.Web.Base.Models.Grid;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Business.Administration;
using TrackIt.Business.Inventory;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.DataAccess;
using TrackIt.Core.ServiceManagement;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Core.FileStorage;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public partial class InventoryController : TrackItWebController
    {
        #region ItemType: IMEI

        /// <summary>
        /// Returns one item of the asset as an ItemDTO. Any failure, including a missing or
        /// repeated id, is rethrown as JsonActionException and carries the item id for the report.
        /// </summary>
        [CompressAttribute]
        public JsonResult OpenTrackedItem(Guid guid, int id)
        {
            try
            {
                Asset asset = Service.GetAsset(guid);
                // Single throws when no item, or more than one item, has this id, so the catch
                // below also covers a bad id.
                Item item = asset.Items.Single(i => { return i.Id == id; });
                return JsonSuccessResult(new
                {
                    item = new ItemDTO(item)
                });
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.OpenTrackedItem, id);
            }
        }

        /// <summary>
        /// Validation is turned off because the "item" form field holds raw JSON, whose characters
        /// request validation could reject. The posted DTO is matched to an item of the asset by
        /// its Id and written onto that item.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult SaveTrackedItem(Guid guid)
        {
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                ItemDTO itemDto = jsonSerializer.Deserialize<ItemDTO>(this.Request["item"]);

                Asset asset = Service.GetAsset(guid);
                // The DTO's own Id picks the target item; Single throws if that id is not present
                // exactly once among the asset's items.
                Item item = asset.Items.Single(i => { return i.Id == itemDto.Id; });

                // No database session is opened in this action, so whatever ToItem changes stays
                // on the asset instance that Service.GetAsset returned.
                itemDto.ToItem(item);

                return JsonSuccessResult();
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.SaveTrackedItem);
            }
        }

        /// <summary>
        /// Turns one item of the asset into a new asset of the given type and returns the new
        /// asset's id. The item and the cached asset type are resolved before the session opens, so
        /// a bad id fails without touching the database.
        /// </summary>
        [RequiresDBSessionAttribute]
        public JsonResult PromoteItemToAsset(Guid guid, int itemId, int typeId)
        {
            try
            {
                Asset asset = Service.GetAsset(guid);
                Item item = asset.Items.Single(i => { return i.Id == itemId; });
                AssetType type = CachedAssetTypes.FindAssetTypeById(typeId);

                // The connection and the service are both disposed when the block ends, even when
                // an exception escapes. The calls inside use the DatabaseSession property.
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    Asset newAsset = inventoryService.PromoteItemToAsset(DatabaseSession, item, type);
                    // Commits the promotion made through the session; the new asset's id is read
                    // only after this call.
                    DatabaseSession.SaveChanges();
                    return JsonSuccessResult(new
                    {
                        id = newAsset.Id
                    });
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.PromoteItemToAsset);
            }
        }

        #region Item Duplicate Serial Number

        /// <summary>
        /// Checks in two stages. It first scans the asset's items, leaving out itemId itself, and
        /// queries the database only when that scan finds nothing. There is no try/catch here, so
        /// exceptions reach the caller without an error code.
        /// </summary>
        [RequiresDBSessionAttribute]
        [ValidateInput(false)]
        public JsonResult IsDuplicateSerialNumber(Guid guid, int itemId, string serialNumber)
        {
            Asset asset = Service.GetAsset(guid);
            bool duplicated = asset.Items.Count(item => { return item.SerialNumber == serialNumber && item.Id != itemId; }) > 0;
            if (!duplicated)
            {
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    ItemCollection collection = inventoryService.FindItemsBySerialNumber(DatabaseSession, serialNumber);
                    // Two or more stored matches count as a duplicate even if one of them is
                    // itemId. A single match counts only when it belongs to another item. Example:
                    // serial "S" is stored once on item 7; checking item 7 gives false, checking
                    // item 9 gives true.
                    duplicated = collection.Count > 1 ||
                                (collection.Count == 1 && collection[0].Id != itemId);
                }
            }
            return JsonSuccessResult(new
            {
                duplicated = duplicated
            });
        }
        
        #endregion

        #region Unassigned

        /// <summary>
        /// Moves every listed item of the asset to unassigned within one session. The "ids" request
        /// field is a JSON array of item ids. An empty array still reaches SaveChanges, with
        /// nothing moved.
        /// </summary>
        [RequiresDBSessionAttribute]
        [CompressAttribute]
        public JsonResult TransferToUnassigned(Guid guid)
        {
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                IdCollection ids = jsonSerializer.Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids", null));
                Asset asset = Service.GetAsset(guid);
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    foreach (int itemId in ids)
                    {
                        // If any id is not on the asset exactly once, Single throws, SaveChanges
                        // below is never reached, and the error is reported as
                        // TransferToUnassigned.
                        Item item = asset.Items.Single(i => { return i.Id == itemId; });
                        inventoryService.TransferItemToUnassigned(DatabaseSession, item);
                    }
                    DatabaseSession.SaveChanges();
                    
                    return JsonSuccessResult();
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.TransferToUnassigned);
            }
        }

        /// <summary>
        /// Moves the listed items from the asset identified by guid to the asset with database id
        /// assetId. The source comes from Service, while the target is loaded through the inventory
        /// service inside the session.
        /// </summary>
        [RequiresDBSessionAttribute]
        [CompressAttribute]
        public JsonResult TransferToAnotherAsset(Guid guid, int assetId)
        {
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                IdCollection ids = jsonSerializer.Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids", null));
                Asset asset = Service.GetAsset(guid);
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    // The target is loaded once, before the loop, and shared by every transfer.
                    Asset newAsset = inventoryService.GetAsset(DatabaseSession, assetId);
                    foreach (int itemId in ids)
                    {
                        // Each id must appear exactly once on the source asset; otherwise Single
                        // throws before SaveChanges runs.
                        Item item = asset.Items.Single(i => { return i.Id == itemId; });
                        inventoryService.TransferItemToAsset(DatabaseSession, item, newAsset);
                    }
                    DatabaseSession.SaveChanges();
                    
                    return JsonSuccessResult();
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.TransferToAnotherAsset);
            }
        }

        #endregion
        #endregion

        #region ItemType: Audit

        /// <summary>
        /// Returns the audit queue entry's extended info as content rather than JSON. Errors are
        /// turned into an HTML report instead of being thrown, so the response always carries
        /// content.
        /// </summary>
        [RequiresDBSessionAttribute]
        [CompressAttribute]
        public ContentResult GetAuditQueueExtendedInformation(int auditQueId)
        {
            String result = null;
            try
            {
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(base.ClientCredentials))
                {
                    AuditQueue auditQueue = inventoryService.GetAuditQueue(DatabaseSession, auditQueId);
                    // The text is HTML-encoded, so markup stored in ExtendedInfo is shown as text
                    // and not rendered.
                    result = HttpUtility.HtmlEncode(auditQueue.ExtendedInfo);
                }
            }
            catch (JsonActionException ex)
            {
                result = BuildErrorHtmlReport(ex);
            }
            catch (Exception ex)
            {
                result = BuildErrorHtmlReport(new JsonActionException(ex, InventoryWebErrorCode.GetAuditQueueExtendedInformation, auditQueId));
            }
            return Content(result);
        }

        /// <summary>
        /// Asks ServiceManagement to audit and merge the given assets and returns the request id.
        /// "assetIds" is a JSON array of ints, and trackProgress is passed through unchanged.
        /// </summary>
        [CompressAttribute]
        public JsonResult AuditWorkstations(bool trackProgress = true)
        {
            try
            {
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                List<int> assetIds = jsonSerializer.Deserialize<List<int>>(GetRequestParam<string>(Request, "assetIds", null));
                // -1 is returned when the list is empty, since then no request is made.
                int id = -1;

                using (Inventory inventoryService = InventoryFactory.GetInstance(base.ClientCredentials))
                {
                    if (assetIds.Count > 0)
                    {
                        using (TrackIt.Core.ServiceManagement.ServiceManagement serviceManagement = TrackIt.Core.ServiceManagement.ServiceManagementFactory.GetInstance(base.ClientCredentials))
                        {
                            id = serviceManagement.RequestAuditMergeAssets(assetIds, trackProgress);
                        }
                    }
                    return JsonSuccessResult(new
                    {
                        id = id
                    });
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.AuditWorkstations);
            }
        }

        /// <summary>
        /// Starts a merge of pending audit data through ServiceManagement and returns the request
        /// id it gives back.
        /// </summary>
        public JsonResult MergeAuditData()
        {
            try
            {
                int mergeRequestId = -1;
                using (TrackIt.Core.ServiceManagement.ServiceManagement serviceManagement = TrackIt.Core.ServiceManagement.ServiceManagementFactory.GetInstance(base.ClientCredentials))
                {
                    mergeRequestId = serviceManagement.RequestMerge(true);
                }
                return JsonSuccessResult(new
                {
                    id = mergeRequestId
                });
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.MergeAuditData);
            }
        }

        /// <summary>
        /// Reads the state of a merge request and returns its fields under camelCase names. The
        /// ServiceManagement instance is disposed before the fields are read from the progress
        /// object.
        /// </summary>
        public JsonResult GetMergeRequestProgress(int mergeRequestId)
        {
            MergeRequestProgress progress = null;
            try
            {
                using (TrackIt.Core.ServiceManagement.ServiceManagement serviceManagement = TrackIt.Core.ServiceManagement.ServiceManagementFactory.GetInstance(base.ClientCredentials))
                {
                    progress = serviceManagement.RequestMergeProgress(mergeRequestId);
                }
                return JsonSuccessResult(new
                {
                    fileBeingMerged = progress.FileBeingMerged,
                    numberOfFilesLeftToMerge = progress.NumberOfFilesLeftToMerge,
                    filesFailed = progress.FilesFailed,
                    filesMerged = progress.FilesMerged,
                    filesSkipped = progress.FilesSkipped,
                    requestState = progress.RequestState
                });
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetMergeRequestProgress, mergeRequestId);
            }
        }

        /// <summary>
        /// Ends progress tracking for the given merge request id and returns an empty success
        /// result.
        /// </summary>
        public JsonResult StopMergeProgressTracking(int mergeRequestId)
        {
            try
            {
                using (TrackIt.Core.ServiceManagement.ServiceManagement serviceManagement = TrackIt.Core.ServiceManagement.ServiceManagementFactory.GetInstance(base.ClientCredentials))
                {
                    serviceManagement.RequestStopProgressTracking(mergeRequestId);
                }
                return JsonSuccessResult();
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetMergeRequestProgress, mergeRequestId);
            }
        }

        /// <summary>
        /// The mergeRequestId parameter goes only into the error report; the cancel call itself
        /// takes no id.
        /// </summary>
        public JsonResult CancelMergeRequest(int mergeRequestId)
        {
            try
            {
                using (TrackIt.Core.ServiceManagement.ServiceManagement serviceManagement = TrackIt.Core.ServiceManagement.ServiceManagementFactory.GetInstance(base.ClientCredentials))
                {
                    serviceManagement.CancelMergeRequest();
                }
                return JsonSuccessResult();
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.CancelMergeRequest, mergeRequestId);
            }
        }

        /// <summary>
        /// Returns the text of a merge request's log file. The path comes from the same progress
        /// call that GetMergeRequestProgress uses.
        /// </summary>
        [CompressAttribute]
        public ContentResult GetMergeLogFileContent(int mergeRequestId)
        {
            MergeRequestProgress progress = null;
            String result = null;

            try
            {
                using (TrackIt.Core.ServiceManagement.ServiceManagement serviceManagement = TrackIt.Core.ServiceManagement.ServiceManagementFactory.GetInstance(base.ClientCredentials))
                {
                    progress = serviceManagement.RequestMergeProgress(mergeRequestId);
                }
                // If the log file does not exist, result stays null and Content returns an empty
                // body.
                if (System.IO.File.Exists(progress.LogFile))
                {
                    result = System.IO.File.ReadAllText(progress.LogFile);
                    if (!String.IsNullOrEmpty(result))
                    {
                        // The multi-line formatting is applied only to non-empty text.
                        result = TrackItController.FormatMultiLineString(result);
                    }
                }
            }
            catch (JsonActionException ex)
            {
                result = BuildErrorHtmlReport(ex);
            }
            catch (Exception ex)
            {
                result = BuildErrorHtmlReport(new JsonActionException(ex, InventoryWebErrorCode.GetMergeLogFileContent, mergeRequestId));
            }
            return Content(result);
        }

        /// <summary>
        /// Returns the asset's audits as an array of id and date pairs; an asset with no audits
        /// gives an empty array. These ids are what GetHardwareTree expects as auditId.
        /// </summary>
        [CompressAttribute]
        public JsonResult GetAuditDates(Guid guid)
        {
            try
            {
                Asset asset = Service.GetAsset(guid);

                return base.JsonSuccessResult(asset.Audits.Select(a => new 
                {
                    auditId = a.Id,
                    auditDate = a.AuditDate
                }).ToArray());
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetAuditDates);
            }
        }

        #endregion

        #region Tree

        /// <summary>
        /// Lists the hardware tree views found for the asset type name and the current technician,
        /// with their localized names.
        /// </summary>
        [CompressAttribute]
        [RequiresDBSessionAttribute]
        public JsonResult GetHardwareTreeViews(String assetType)
        {
            try
            { 
                using (Administration administrationService = AdministrationFactory.GetInstance(base.ClientCredentials))
                using (DBSession db = DatabaseSession.Connect())
                {
                    GridViewCollection viewCollection = administrationService.FindHardwareTreeViews(DatabaseSession, assetType, TechnicianInfo.Id);
                    var result = viewCollection.Select(gv => new
                    {
                        id = gv.Id,
                        name = gv.GetLocalizedName(),
                        type = gv.Type
                    });
                    return base.JsonSuccessResult(result);
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetHardwareTreeViews);
            }
        }

        /// <summary>
        /// Builds the mobile hardware tree for an asset loaded by its database id inside the
        /// session, not through Service.
        /// </summary>
        [CompressAttribute]
        [RequiresDBSessionAttribute]
        public JsonResult GetMobileHardwareTreeById(int assetId)
        {
            try
            {
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    Asset asset = inventoryService.GetAsset(DatabaseSession, assetId);

                    return BuildMobileHardwareTree(DatabaseSession, inventoryService, asset);
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetHardwareTree);
            }
        }

        /// <summary>
        /// Same as GetMobileHardwareTreeById, except the asset comes from Service by guid. Both
        /// share BuildMobileHardwareTree.
        /// </summary>
        [CompressAttribute]
        [RequiresDBSessionAttribute]
        public JsonResult GetMobileHardwareTree(Guid guid)
        {
            try
            {
                Asset asset = Service.GetAsset(guid);

                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    return BuildMobileHardwareTree(DatabaseSession, inventoryService, asset);
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetHardwareTree);
            }
        }

        /// <summary>
        /// Reshapes a tree recursively so that no node holds property items beside child nodes. A
        /// node with only items is flagged as a properties node and is not descended into. A node
        /// that holds both kinds gets its items moved into one new "{0} Properties" node. A node
        /// with only child nodes, or with no children at all, is left as it is, apart from
        /// recursion into its children.
        /// </summary>
        private void MovePropertiesIntoPropertyNodes(HardwareTreeNode parentNode)
        {
            HardwareTreeNode propertyNode = null;
            bool hasItem = false;
            bool hasChild = false;
            bool hasItemAndChild = false;
            // The scan stops as soon as both an item and a child node have been seen, because only
            // the combination matters.
            foreach (HardwareTreeItemBase childNode in parentNode.data)
            {
                if (childNode is HardwareTreeItem && !hasItem)
                {
                    hasItem = true;
                }
                if (childNode is HardwareTreeNode && !hasChild)
                {
                    hasChild = true;
                }
                if (hasItem && hasChild)
                {
                    hasItemAndChild = true;
                    break;
                }
            }
            if (hasItem && !hasChild)
            {
                parentNode.isPropertiesNode = true;
            }
            else
            {
                // The loop runs backwards so that RemoveChild only shifts entries that have
                // already been visited. Example: with children [A item, Cache node, B item], B is
                // moved, then Cache is recursed into, then A is moved.
                for (int idx = parentNode.data.Count - 1; idx >= 0; idx--)
                {
                    HardwareTreeItemBase childNode = parentNode.data[idx];
                    if (childNode is HardwareTreeNode)
                    {
                        MovePropertiesIntoPropertyNodes((HardwareTreeNode)childNode);
                    }
                    if (childNode is HardwareTreeItem)
                    {
                        // Items are moved only when the parent mixes both kinds; otherwise they
                        // stay where they are.
                        if (hasItemAndChild)
                        {
                            HardwareTreeItem propertyItem = (HardwareTreeItem)childNode;
                            if (propertyNode == null)
                            {
                                propertyNode = new HardwareTreeNode();
                                // The node is created lazily, once per parent. Its label is the
                                // translated format string filled in with the parent's name, then
                                // HTML-encoded.
                                propertyNode.name = HttpUtility.HtmlEncode(String.Format(MetadataManager.Translate("{0} Properties"), parentNode.name));
                                propertyNode.expanded = true;
                                propertyNode.iconCls = "hd-tree-properties";
                                propertyNode.isPropertiesNode = true;
                            }
                            propertyNode.AddChild(propertyItem);
                            parentNode.RemoveChild(propertyItem);
                        }
                    }
                }
            }
            if (propertyNode != null)
            {
                // The properties node is added only after the loop, so it is never visited or
                // moved by the loop itself.
                parentNode.PushChild(propertyNode);
            }
        }

        /// <summary>
        /// Builds the hardware tree of one audit of the asset, using the technician's active view
        /// for the asset's system type. If no such view is found, it falls back to the default
        /// view.
        /// </summary>
        [CompressAttribute]
        [RequiresDBSessionAttribute]
        public JsonResult GetHardwareTree(Guid guid, int auditId)
        {
            try
            {
                Asset asset = Service.GetAsset(guid);
                // The lookup uses the asset type's SystemAssetTypeId, so the view and preference
                // key come from the system type's name.
                string assetType = CachedAssetTypes.FindAssetTypeById(asset.Type.SystemAssetTypeId).Name;
                int selectedViewId = GetUserPreferences().GetActiveHardwareTreeViewId(assetType);

                using (Administration administrationService = AdministrationFactory.GetInstance(base.ClientCredentials))
                using (DBSession db = DatabaseSession.Connect())
                using (Inventory inventoryService = InventoryFactory.GetInstance(ClientCredentials))
                {
                    // FindHardwareTreeView returns null when the preferred view id does not match
                    // a view for this type and technician, which triggers the default below.
                    GridView hwTreeView = administrationService.FindHardwareTreeView(DatabaseSession, assetType, TechnicianInfo.Id, selectedViewId);
                    if (hwTreeView == null)
                    {
                        hwTreeView = administrationService.GetDefaultHardwareTreeView(DatabaseSession, assetType);
                    }

                    // A record of all properties are kept against each audit, we can pivot from this to poplate the tree.
                    // We always want to show all possible properties, even when for some reason a DB version has none recorded.
                    PropertySnapShot propertyData = inventoryService.GetPropertySnapShot(DatabaseSession, asset.Audits.Single(a => { return a.Id == auditId; }));
                    HardwareTreeNode hardwareTreeNode = BuildHardwareTree(asset, hwTreeView, inventoryService, propertyData);
                    // Only the root's children are sent as tree, together with the id and
                    // localized name of the view actually used.
                    return base.JsonSuccessResult(new
                    {
                        hardwareTreeViewId = hwTreeView.Id,
                        hardwareTreeViewName = hwTreeView.GetLocalizedName(),
                        tree = hardwareTreeNode.data
                    });
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetHardwareTree);
            }
        }

        #endregion

    }
}
