/*
 * Serves JSON to a web client so it can view software-title and tracked-item properties and open
 * and save an asset across two requests. The property actions load one entity, walk a field list
 * from the mobile configuration and collect the values into a print-record model. OpenAsset loads
 * the asset in a new DBSession, creates an empty audit if the asset has none, and stores the
 * session and asset under the DTO's Guid. SaveAsset has to come after OpenAsset, since it finds
 * that pair again through the Guid posted back, applies the client's edits and persists them.
 * Exceptions in the public actions are rethrown as JsonActionException with an action-specific
 * error code.
 */
#region Imports

using System;
using System.IO;
using System.Web.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
using TrackIt.Business.Cache;
using TrackIt.Business.Inventory;
using TrackIt.Business.Library;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.FileAttachment;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;

#endregion

namespace TrackIt.Application.Web.TrackItWeb.Controllers {
	public partial class InventoryController : TrackItWebController {
		#region Action Methods

		/// <summary>
		///     Gets the properties for the specified software title
		/// </summary>
		/// <param name="id">The ID of the software title</param>
		[RequiresDBSession]
		[Compress]
		public JsonResult GetSoftwareTitleProperties(int id)
		{
			try {
				// Maps each configured field key to a property value read from the loaded entity.
				var assetService = new MobileAssetService(this);

				// Keeps a connection open for the queries below, which go through the controller's
				// DatabaseSession.
				using (var dbSession = DatabaseSession.Connect()) {
					using (var softwareLicensing = Business.SoftwareLicensing.SoftwareLicensingFactory.GetInstance(ClientCredentials)) {
						var softwareTitle = softwareLicensing.GetSoftwareTitle(DatabaseSession, id, false);
						var printRecordData = new TrackIt.Application.Web.Base.Models.Report.PrintRecordData(softwareTitle.Id);

						var mobileConfiguration = GetMobileConfiguration(false);
						var fieldList = mobileConfiguration.ViewTitleFields;
						// Fields are dynamic, so key and isAuto are resolved at runtime.
						foreach (dynamic field in fieldList) {
							TrackIt.Application.Web.Base.Models.Report.PrintRecordProperty printRecordProperty = assetService.GetTitlePrintRecordProperty(field.key, softwareTitle);
							// Non-auto fields are always added, even when blank, but auto fields
							// only when they have text; an auto field whose value is "  " is
							// skipped.
							if (!field.isAuto || !String.IsNullOrWhiteSpace(printRecordProperty.Value)) {
								printRecordData.Add(printRecordProperty);
							}
						}

						return JsonSuccessResult(printRecordData);
					}
				}
			} catch (Exception exception) {
				// The title id is passed along with the error code.
				throw new JsonActionException(exception, InventoryWebErrorCode.GetSoftwareTitleProperties, id);
			}
		}

		/// <summary>
		///     Gets the properties for the specified tracked item.
		/// </summary>
		/// <param name="id">The ID of the tracked item.</param>
		[RequiresDBSession]
		[Compress]
		public JsonResult GetTrackedItemProperties(int id)
		{
			try {
				var assetService = new MobileAssetService(this);

				using (var dbSession = DatabaseSession.Connect()) {
					using (var inventory = InventoryFactory.GetInstance(ClientCredentials)) {
						var item = inventory.GetItem(DatabaseSession, id);
						var printRecordData = new TrackIt.Application.Web.Base.Models.Report.PrintRecordData(item.Id);

						var mobileConfiguration = GetMobileConfiguration(false);
						var fieldList = mobileConfiguration.ViewTrackedItemFields;
						foreach (dynamic field in fieldList) {
							TrackIt.Application.Web.Base.Models.Report.PrintRecordProperty printRecordProperty = assetService.GetTrackedItemPrintRecordProperty(field.key, item);
							// Uses the same inclusion rule as for software titles.
							if (!field.isAuto || !String.IsNullOrWhiteSpace(printRecordProperty.Value)) {
								printRecordData.Add(printRecordProperty);
							}
						}

						return JsonSuccessResult(printRecordData);
					}
				}
			} catch (Exception exception) {
				throw new JsonActionException(exception, InventoryWebErrorCode.GetTrackedItemProperties, id);
			}
		}

		/// <summary>
		///     Opens the specified asset.
		/// </summary>
		/// <param name="id">The ID identifying the asset to open.</param>
		[Compress]
		public JsonResult OpenAsset(int id)
		{
			try {
				// Opens a fresh DBSession rather than the request's one, because it is kept with
				// the asset at the StoreConnectedAsset call for a later SaveAsset.
				var dbSession = DBSession.OpenNew(ClientCredentials);
				using (var connectedSession = dbSession.Connect()) {
					using (var inventory = InventoryFactory.GetInstance(ClientCredentials)) {
						var asset = inventory.GetAsset(dbSession, id, true);

						var auditCount = inventory.GetAuditCount(dbSession, asset);
						// An asset with no audits gets an empty audit, and the asset is persisted
						// in its own transaction before it is returned.
						if (auditCount == 0) {
							inventory.CreateEmptyAudit(dbSession, asset);

							// The finally block ends activity logging whether the commit succeeds
							// or fails.
							dbSession.BeginAutoLogActivity(ActivityType.LoginUsageActivity);
							try {
								dbSession.BeginTransaction();
								inventory.PersistAsset(dbSession, asset);
								dbSession.CommitTransaction();
							}
							catch {
								// Rolls back and rethrows, so the outer catch wraps the original
								// error.
								RollbackTransaction(dbSession);
								throw;
							}
							finally {
								dbSession.EndAutoLogActivity();
							}
						}

						var assetPermission = GetAssetPermission(dbSession, id);

						// An asset type missing from the cached types marks both the asset-type
						// and asset-type-info caches for refresh.
						if (CachedAssetTypes.FindAssetTypeById(asset.Type.Id) == null) {
							using (var cache = CacheFactory.GetInstance(null)) {
								cache.SetRefreshCacheFlag(CachedEntityType.AssetTypeEntityType, true);
								cache.SetRefreshCacheFlag(CachedEntityType.AssetTypeInfoEntityType, true);
							}
						}

						var assetDTO = new AssetDTO(ClientCredentials, asset, assetPermission);

						// SaveAsset later finds the session and asset by the Guid carried in the
						// posted DTO.
						Service.StoreConnectedAsset(assetDTO.Guid, new ConnectedAsset(dbSession, asset));

						return JsonSuccessResult(assetDTO);
					}
				}
			} catch (Exception exception) {
				throw new JsonActionException(exception, InventoryWebErrorCode.OpenAsset);
			}
		}

		/// <summary>
		///     Saves the asset.
		/// </summary>
		[AcceptVerbs(HttpVerbs.Post)]
		[Compress]
		[ValidateInput(false)]
		public JsonResult SaveAsset()
		{
			try {
				var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
				// The "asset" form field holds the client's edited AssetDTO as JSON.
				var assetDto = serializer.Deserialize<AssetDTO>(Request["asset"]);

				using (var inventory = InventoryFactory.GetInstance(ClientCredentials)) {
					// Depends on an earlier OpenAsset that stored an entry under this Guid.
					var connectedAsset = Service.GetConnectedAsset(assetDto.Guid);
					var asset = connectedAsset.Object;
					var dbSession = connectedAsset.DBSession;

					using (var connectedSession = dbSession.Connect()) {
						// Captures the type before ToAsset overwrites the asset, so
						// HandleAssetTypeChanged can compare old and new.
						var originalAssetTypeInfo = asset.Type;
						assetDto.ToAsset(ClientCredentials, asset);
						HandleAssetTypeChanged(dbSession, asset, originalAssetTypeInfo);

						// The asset is unlocked only while it is saved, and the finally block
						// relocks it whether the save succeeds or fails.
						inventory.UnlockAsset(dbSession, asset);
						try {
							dbSession.BeginAutoLogActivity(ActivityType.LoginUsageActivity);
							dbSession.BeginTransaction();

							// Attachments are processed inside the transaction before the asset is
							// persisted.
							AttachmentService.ProcessAttachments(asset.Attachments, assetDto.Guid);
							inventory.PersistAsset(dbSession, asset);

							dbSession.CommitTransaction();
						}
						catch {
							RollbackTransaction(dbSession);
							throw;
						}
						finally {
							dbSession.EndAutoLogActivity();
							inventory.LockAsset(dbSession, asset);
						}

						// Graphic and attachment syncing run after the commit, outside the
						// transaction.
						UpdateAssetGraphic(assetDto, asset);
						AttachmentService.SynchronizeAttachments(asset.Attachments, asset.FileAttachments, BaseAttachmentType.Other,
							asset.Id, assetDto.Guid);

						// Reloads permissions and refills the DTO from the saved asset, so the
						// response shows what was persisted.
						var assetPermission = GetAssetPermission(dbSession, asset.Id);
						assetDto.FromAsset(ClientCredentials, asset, assetPermission);

						return JsonSuccessResult(assetDto);
					}
				}
			} catch (Exception exception) {
				throw new JsonActionException(exception, InventoryWebErrorCode.SaveAsset);
			}
		}

		/// <summary>
		/// Acts only when the client marked the graphic as changed: it deletes the previously saved
		/// graphic file, then copies the new one from the Guid's temporary attachment directory
		/// into "AssetRepository", named by the asset id.
		/// </summary>
		private void UpdateAssetGraphic(AssetDTO assetDto, Asset asset)
		{
			using (var inventory = InventoryFactory.GetInstance(ClientCredentials)) {
				if (assetDto.IsAssetGraphicDirty) {
					// Delete original graphic
					if (!String.IsNullOrEmpty(assetDto.LastSavedAssetGraphicFileName)) {
						try {
							inventory.DeleteFileAttachment(asset, assetDto.LastSavedAssetGraphicFileName);
						} catch (Exception exception) {
							// A failed delete is logged and not rethrown, so the new graphic is
							// still copied and the save still reports success.
							TrackIt.Utility.Common.Logging.Log.Error(exception, "Failed to delete asset graphic.");
						}
					}

					// Only the first file attachment is treated as the graphic; with no
					// attachments nothing is copied.
					var attachmentName = asset.FileAttachments.Count == 0 ? null : asset.FileAttachments[0].Name;
					if (attachmentName != null) {
						var temporaryFilePath = Path.Combine(AttachmentService.GetTemporaryAttachmentDirectory(assetDto.Guid), attachmentName);
						using (var fileStorage = FileStorageFactory.GetInstance(null)) {
							fileStorage.Copy("AssetRepository", temporaryFilePath, asset.Id.ToString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the asset's type-dependent data only when the edit moved it to a type with a
		/// different system asset type.
		/// </summary>
		private void HandleAssetTypeChanged(DBSession dbSession, Asset asset, AssetTypeInfo originalAssetTypeInfo)
		{
			var assetTypeChanged = (originalAssetTypeInfo.Id != asset.Type.Id);
			if (assetTypeChanged) {
				AssetType originalAssetType;
				AssetType newAssetType;

				using (var cache = CacheFactory.GetInstance(ClientCredentials)) {
					var dummy = (AssetTypeInfoCollection) cache.GetEntities(CachedEntityType.AssetTypeInfoEntityType, ClientCredentials);
					originalAssetType = CachedAssetTypes.FindAssetTypeById(originalAssetTypeInfo.Id);
					newAssetType = CachedAssetTypes.FindAssetTypeById(asset.Type.Id);
				}

				// Two asset types that share one system asset type only change the type reference,
				// and ChangeAssetType is not called.
				var systemAssetTypeChanged = (originalAssetType.SystemAssetType.Id != newAssetType.SystemAssetType.Id);
				if (systemAssetTypeChanged) {
					using (var inventory = InventoryFactory.GetInstance(ClientCredentials)) {
						inventory.ChangeAssetType(dbSession, asset, originalAssetType, newAssetType);
					}
				}
			}
		}
		#endregion		
	}
}
