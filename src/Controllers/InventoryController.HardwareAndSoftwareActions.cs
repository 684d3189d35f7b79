/*
 * JSON endpoints for the inventory controller that edit hardware attributes of an asset's first
 * audit, recategorize files and installed programs, copy assets, link programs and files to
 * software titles, and return detail or count data. Every action wraps its work in a try/catch and
 * rethrows any failure as a JsonActionException carrying an error code specific to that action.
 * Hardware-attribute actions get an asset through Service, either as a connected asset with its
 * own DBSession or as a plain asset. The other actions use the controller's DatabaseSession, and
 * the ones that write call SaveChanges before leaving the connected block. Inventory and
 * SoftwareLicensing objects are built per call from ClientCredentials and disposed by using
 * blocks.
 */
using System;
using System.Linq;
using System.Security.Permissions;
using System.Web;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Business.Administration;
using TrackIt.Business.Inventory;
using TrackIt.Business.SoftwareLicensing;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.SoftwareLicensing;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Business.Cache.Inventory;
using TrackIt.Business.Purchasing;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public partial class InventoryController : TrackItWebController
    {
        /// <summary>
        /// Turns one hardware property value of the asset's first audit into a tracked item, using
        /// the session that came with the connected asset for guid. The product is ensured before
        /// the session is connected, then the transfer runs inside the connection, and the new item
        /// is returned as an ItemDTO.
        /// </summary>
        [Compress]
        public JsonResult CreateTrackedItemFromHardware(Guid guid, int pvId)
        {
            JsonResult result;

            try
            {
                ConnectedAsset connectedAsset = Service.GetConnectedAsset(guid);
                DBSession dbSession = connectedAsset.DBSession;
                Asset asset = connectedAsset.Object;

                // Single throws when no value or more than one value in the first audit has this
                // id, and the outer catch turns that into the action's JSON error.
                PropertyValue pv = asset.Audits[0].PropertyValues.Single(p => p.Id == pvId);

                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    // The arguments are the product name that inventory derives for this component
                    // and the component definition's localized name.
                    EnsureProductExists(
                        inventory.GetProductNameForComponent(pv), 
                        pv.AssetPropertyDefinition.ComponentDefinition.LocalizedName);
                    
                    using (dbSession.Connect())
                    {
                        Item item = inventory.TransferHardwareToItem(
                            dbSession, asset, pv.AssetPropertyDefinition, pv.Value);
                        // The result is assigned here but returned after the using blocks, so the
                        // session connection and the inventory object are disposed before the
                        // response leaves.
                        result = JsonSuccessResult(new { item = new ItemDTO(item) });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.CreateTrackedItemFromHardware);
            }
            return result;
        }

        /// <summary>
        /// Creates a new asset of type typeId from a hardware value, then moves that hardware onto
        /// the new asset as an item. Unlike the action above, the asset comes from Service.GetAsset
        /// and all database work goes through the controller's DatabaseSession.
        /// </summary>
        [RequiresDBSession, Compress]
        public JsonResult PromoteHardwareToAsset(Guid guid, int pvId, int typeId)
        {
            JsonResult result;

            try
            {
                Asset asset = Service.GetAsset(guid);
                PropertyValue pv = asset.Audits[0].PropertyValues.Single(p => p.Id == pvId);

                AssetType assetType = CachedAssetTypes.FindAssetTypeById(typeId);

                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {                    
                    using (DatabaseSession.Connect())
                    {
                        // Promotion must run first because its returned target asset is the
                        // destination passed to TransferHardwareToItem below.
                        Asset target = inventory.PromoteHardwareToAsset(
                            DatabaseSession, asset, pv.AssetPropertyDefinition, pv.Value, assetType);

                        EnsureProductExists(
                            inventory.GetProductNameForComponent(pv), 
                            pv.AssetPropertyDefinition.ComponentDefinition.LocalizedName);
                        
                        inventory.TransferHardwareToItem(DatabaseSession, asset, target, pv.AssetPropertyDefinition, pv.Value);
                        // One SaveChanges covers both the promotion and the transfer, and an
                        // exception in either step skips it.
                        DatabaseSession.SaveChanges();
                        // Only the new asset's id is returned to the client.
                        result = JsonSuccessResult(new { assetId = target.Id });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.PromoteHardwareToAsset);
            }

            return result;
        }

        /// <summary>
        /// Calls UnStickyValue on two copies of the property value: the editable one loaded through
        /// the connected session and the pv held in the asset model from Service. The model is
        /// updated only after the database block finishes, so if the load or update throws, the
        /// model is left unchanged.
        /// </summary>
        public JsonResult ResumeHardwareUpdates(Guid guid, int pvId)
        {
            try
            {
                ConnectedAsset connectedAsset = Service.GetConnectedAsset(guid);
                DBSession dbSession = connectedAsset.DBSession;
                Asset asset = connectedAsset.Object;

                PropertyValue pv = asset.Audits[0].PropertyValues.Single(p => p.Id == pvId);

                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    using (dbSession.Connect())
                    {
                        // Loads the session-tracked copy of value pvId from the first audit, which
                        // is separate from the pv instance found above.
                        PropertyValue dbPV = inventory.GetPropertyValueForEdit(dbSession, asset.Audits[0], pvId);

                        // Update property value.
                        dbPV.UnStickyValue();
                    }
                }

                // Update model
                pv.UnStickyValue();

                // The response carries no payload, so the client keeps whatever it has already
                // shown.
                return JsonSuccessResult();
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.ResumeHardwareUpdates);
            }
        }

        /// <summary>
        /// ValidateInput(false) lets stickyValue contain text that ASP.NET request validation would
        /// otherwise reject as markup. Like ResumeHardwareUpdates, the action updates the database
        /// copy first and then the model copy.
        /// </summary>
        [ValidateInput(false)]
        public JsonResult EditHardwareAttribute(Guid guid, int pvId, int? parentPvId, string stickyValue)
        {
            try
            {
                ConnectedAsset connectedAsset = Service.GetConnectedAsset(guid);
                DBSession dbSession = connectedAsset.DBSession;
                Asset asset = connectedAsset.Object;

                PropertyValue pv = asset.Audits[0].PropertyValues.Single(p => p.Id == pvId);
                // A null parentPvId gives a null parent. A parentPvId of 7 requires exactly one
                // value with Id 7 in the first audit, or Single throws.
                PropertyValue parentPV = parentPvId == null
                    ? null
                    : asset.Audits[0].PropertyValues.Single(p => p.Id == parentPvId);

                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    using (dbSession.Connect())
                    {
                        PropertyValue dbPV = inventory.GetPropertyValueForEdit(dbSession, asset.Audits[0], pvId);
                        
                        // Update property value.
                        dbPV.StickyValue(stickyValue, parentPV);
                    }
                }

                // Update model.
                pv.StickyValue(stickyValue, parentPV);

                return JsonSuccessResult();
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.EditHardwareAttribute);
            }
        }

        /// <summary>
        /// Returns the value the client should edit, for display only. For example, a Bool value
        /// comes back as { value = pv.Value, type = "Bool" }. A value of any type outside the four
        /// listed comes back formatted by GetPropertyValueWithUnit with type "String", so the
        /// client edits it as text.
        /// </summary>
        public JsonResult GetHardwareAttributeEditValue(Guid guid, int pvId)
        {
            try
            {
                Asset asset = Service.GetAsset(guid);
                PropertyValue pv = asset.Audits[0].PropertyValues.Single(p => p.Id == pvId);

                // The enum name from ToString is sent as the type, so the client depends on these
                // member names.
                AssetPropertyDataType dataType = pv.AssetPropertyDefinition.PropertyDataType;

                return JsonSuccessResult(
                    dataType == AssetPropertyDataType.FixedEnumeration
                        || dataType == AssetPropertyDataType.VariableEnumeration
                        || dataType == AssetPropertyDataType.Bool
                        || dataType == AssetPropertyDataType.ChangeState
                    ? new { value = pv.Value, type = pv.AssetPropertyDefinition.PropertyDataType.ToString() }
                        : new { value = GetPropertyValueWithUnit(pv), type = AssetPropertyDataType.String.ToString() }
                    );
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetHardwareAttributeEditValue);
            }
        }

        /// <summary>
        /// Sets the given SoftwareCategorization on a batch of files and commits once.
        /// </summary>
        [RequiresDBSession]
        public JsonResult ChangeFileState(IdCollection ids, SoftwareCategorization state)
        {
            try
            {
                // The bound ids argument is replaced by parsing the raw "ids" request parameter as
                // JSON with JavaScriptSerializer, so only the request value counts.
                ids = new JavaScriptSerializer().Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids"));
                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    using (DatabaseSession.Connect())
                    {
                        FileCollection files = inventory.GetFiles(DatabaseSession, ids);
                        foreach (File file in files)
                        {
                            // Files already in the target state are skipped. For example, with
                            // three ids of which one already matches, PersistFile runs twice.
                            if (file.SoftwareCategorization != state)
                            {
                                file.SoftwareCategorization = state;
                                inventory.PersistFile(DatabaseSession, file);
                            }
                        }

                        // A single SaveChanges after the loop commits all persisted files
                        // together. If any PersistFile throws, nothing is saved.
                        DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.ChangeFileState);
            }
        }

        /// <summary>
        /// Same pattern as ChangeFileState, applied to installed programs: ids are re-read from the
        /// "ids" request parameter, only changed entries are persisted, and one SaveChanges runs at
        /// the end.
        /// </summary>
        [RequiresDBSession]
        public JsonResult ChangeProgramState(IdCollection ids, SoftwareCategorization state)
        {
            try
            {
                ids = new JavaScriptSerializer().Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids"));
                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    using (DatabaseSession.Connect())
                    {
                        InstalledSoftwareCollection installedSoftwares = inventory.GetInstalledSoftwares(DatabaseSession, ids);
                        foreach (InstalledSoftware installedSoftware in installedSoftwares)
                        {
                            if (installedSoftware.SoftwareCategorization != state)
                            {
                                installedSoftware.SoftwareCategorization = state;
                                inventory.PersistInstalledSoftware(DatabaseSession, installedSoftware);
                            }
                        }

                        DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.ChangeProgramState);
            }
        }

        /// <summary>
        /// Copies an asset numberOfCopies times, optionally with its items, only when a lock on it
        /// is obtained. The response is always a success result carrying the copy ids and an
        /// optional message, so the client has to check message to detect a refused copy.
        /// </summary>
        [RequiresDBSession]
        public JsonResult CopyAsset(int id, int numberOfCopies, bool copyItems)
        {
            JsonResult result;
            try
            {
                using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                {
                    using (DatabaseSession.Connect())
                    {
                        IdCollection ids = new IdCollection();
                        // The true argument goes with the lock checks below: WasLocked tells
                        // whether the lock was obtained, and WasAlreadyLockedBySelf tells whether
                        // it was already held before this call.
                        Asset asset = inventory.GetAsset(DatabaseSession, id, true);
                        string message = null;
                        if (asset.WasLocked)
                        {
                            try
                            {
                                // The returned ids are the new copies. They stay an empty
                                // collection on every path where no copy is saved.
                                ids = inventory.CopyAsset(DatabaseSession, asset, numberOfCopies, copyItems);
                                DatabaseSession.SaveChanges();
                            }
                            catch (InvalidAssetException ex)
                            {
                                // Only AssetCannotBeCopied becomes a localized message in a
                                // success response. Any other InvalidAssetException code is
                                // rethrown to the outer catch, and the finally block still runs
                                // first.
                                if (ex.ErrorCode == InventoryErrorCode.AssetCannotBeCopied)
                                {
                                    message = Localizer.GetLabelLocalized(LabelCode.MsgAssetCannotBeCopied);
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            finally
                            {
                                // Releases only a lock this call acquired, so a lock the current
                                // user held beforehand stays in place after the copy.
                                if (!asset.WasAlreadyLockedBySelf)
                                {
                                    // Unlock the asset.
                                    inventory.UnlockAsset(DatabaseSession, asset);
                                }
                            }
                        }
                        else
                        {
                            // A failed lock is reported as a message in a success response with an
                            // empty id list, not as an error.
                            message = "Unable to lock asset.  Copy aborted.";
                        }

                        result = JsonSuccessResult(new { copyIds = ids, message = message });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.CopyAsset);
            }

            return result;
        }

        /// <summary>
        /// Links one program to a software title by wrapping its id in a one-element IdCollection
        /// for the collection-based licensing call, then commits.
        /// </summary>
        [RequiresDBSession]
        public JsonResult AssociateProgramWithTitle(int programId, int titleId)
        {
            try
            {
                using (SoftwareLicensing license = SoftwareLicensingFactory.GetInstance(ClientCredentials))
                {
                    using (DatabaseSession.Connect())
                    {
                        license.AddProgramsToSoftwareTitle(DatabaseSession, titleId, new IdCollection(new int[] { programId }));
                        DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.AssociateProgramWithTitle);
            }
        }

        /// <summary>
        /// Same as AssociateProgramWithTitle, but links one file to the title through
        /// AddFilesToSoftwareTitle.
        /// </summary>
        [RequiresDBSession]
        public JsonResult AssociateFileWithTitle(int fileId, int titleId)
        {
            try
            {
                using (SoftwareLicensing license = SoftwareLicensingFactory.GetInstance(ClientCredentials))
                {
                    using (DatabaseSession.Connect())
                    {
                        license.AddFilesToSoftwareTitle(DatabaseSession, titleId, new IdCollection(new int[] { fileId }));
                        DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.AssociateFileWithTitle);
            }
        }

        /// <summary>
        /// Returns a mailto URL built from the email address of the asset's user, with null as the
        /// second BuildMailToUrl argument.
        /// </summary>
        [RequiresDBSession]
        public JsonResult BuildAssetUserEmailMessage(int assetId)
        {
            JsonResult result;
            try
            {
                using (DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        Asset asset = inventory.GetAsset(DatabaseSession, assetId);
                        // An asset with no user gives an empty address, not an error.
                        string mailTo = asset.User == null ? "" : asset.User.Email.Address;
                        result = JsonSuccessResult(new { mailToURL = BuildMailToUrl(mailTo, null) });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.BuildAssetUserEmailMessage);
            }
            return result;
        }

        /// <summary>
        /// Counts the tracked items of the assets whose ids arrive as a JSON array in the
        /// "assetIds" request parameter. The count is a single total, not a count per asset.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetTrackedItemsCount()
        {
            JsonResult result;

            try
            {
                IdCollection trackedAssetIds = new JavaScriptSerializer().Deserialize<IdCollection>(GetRequestParam<string>(Request, "assetIds"));

                using (DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        int countTrackedItems = inventory.GetItemCountForAssets(DatabaseSession, trackedAssetIds);
                        result = JsonSuccessResult(new { countItems = countTrackedItems });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetTrackedItemsCount);
            }
            return result;
        }

        /// <summary>
        /// Returns the detail fields of one installed program, its usage count, and the name of a
        /// reconciled software title.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetInstalledProgram(int id)
        {
            try
            {
                using (DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        int nbUsed = 0;
                        // When the count lookup throws ObjectNotFoundException, the usage count is
                        // reported as 0 and the program is still loaded. Any other exception goes
                        // to the outer catch.
                        try
                        {
                            nbUsed = inventory.GetInstalledSoftwareCount(DatabaseSession, id).UsedCount;
                        }
                        catch (ObjectNotFoundException)
                        {
                            nbUsed = 0;
                        }

                        InstalledSoftware program = inventory.GetInstalledSoftware(DatabaseSession, id);
                        // Only the first matching title is reported, and an empty string is
                        // reported when there is none.
                        SoftwareTitleCollection softwareTitles = inventory.FindTitlesForProgram(DatabaseSession, id);

                        return JsonSuccessResult(new
                        {
                            Id = program.Id,
                            Publisher = program.Publisher,
                            SoftwareTitle = program.SoftwareTitle,
                            Version = program.Version,
                            ReconciledSoftwareTitle = softwareTitles.Count > 0 ? softwareTitles[0].Name : string.Empty,
                            Count = nbUsed
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetInstalledProgram);
            }
        }

        /// <summary>
        /// File counterpart of GetInstalledProgram, with the same fallback of 0 for a missing count
        /// and the same choice of the first title. The file's ProductName is sent under the key
        /// ProductDescription, the same key SaveInstalledFile reads back into ProductName.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetInstalledFile(int id)
        {
            try
            {
                using (DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        int nbUsed = 0;
                        try
                        {
                            nbUsed = inventory.GetInstalledFileCount(DatabaseSession, id).UsedCount;
                        }
                        catch (ObjectNotFoundException)
                        {
                            nbUsed = 0;
                        }

                        File file = inventory.GetFile(DatabaseSession, id);
                        SoftwareTitleCollection softwareTitles = inventory.FindTitlesForFile(DatabaseSession, id);

                        return JsonSuccessResult(new
                        {
                            Id = file.Id,
                            Name = file.Name,
                            Size = file.Size,
                            Description = file.Description,
                            Vendor = file.Vendor,
                            Version = file.Version,
                            ProductDescription = file.ProductName,
                            ProductVersion = file.ProductVersion,
                            ReconciledSoftwareTitle = softwareTitles.Count > 0 ? softwareTitles[0].Name : string.Empty,
                            Count = nbUsed
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.GetInstalledFile);
            }
        }

        /// <summary>
        /// ValidateInput(false) lets the free-text fields below pass ASP.NET request validation.
        /// </summary>
        [RequiresDBSession, ValidateInput(false)]
        public JsonResult SaveInstalledFile(int fileId)
        {
            try
            {
                using (DatabaseSession.Connect())
                {
                    using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
                    {
                        // Overwrites five descriptive fields from request parameters. Name and
                        // Size are not touched, so this action cannot change them.
                        File file = inventory.GetFile(DatabaseSession, fileId);

                        file.Description = GetRequestParam<string>(Request, "FileDescription");
                        file.Vendor = GetRequestParam<string>(Request, "FileVendor");
                        file.Version = GetRequestParam<string>(Request, "FileVersion");
                        file.ProductName = GetRequestParam<string>(Request, "ProductDescription");
                        file.ProductVersion = GetRequestParam<string>(Request, "ProductVersion");

                        // Persist then SaveChanges, the same two-step write used by
                        // ChangeFileState.
                        inventory.PersistFile(DatabaseSession, file);
                        DatabaseSession.SaveChanges();

                        return JsonSuccessResult();
                    }
                }
            }
            catch (Exception ex)
            {
                throw new JsonActionException(ex, InventoryWebErrorCode.SaveInstalledFile);
            }
        }
    }
}
