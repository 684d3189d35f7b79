/*
 * These actions edit an asset the service holds under a client guid. They unlock and release it,
 * apply department, department number, location and user changes, delete, restore and add tracked
 * items, and serve asset type images and trees, captured files and the audit trail. Most actions
 * fetch the asset from Service by guid, connect a database session, load cached lookup collections
 * and call the inventory business layer. Failures are rethrown as JsonActionException with an
 * error code for that action. The edit handlers run the update between BeginEdit and EndEdit and
 * return GetModifiedGeneralInfoFields so the client can refresh only the fields that changed.
 */
using System;
using System.Web.Mvc;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Web.Script.Serialization;

using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.ClientSession;
using TrackIt.Core.Licensing;
using TrackIt.Core.DataAccess;
using TrackIt.Business.Inventory;
using TrackIt.Business.Cache;
using TrackIt.Business.Administration;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Core.SessionManagement;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.TrackItWeb.Models.Inventory;
using TrackIt.Core.Configuration;
using TrackIt.Core.Security;


namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
	public partial class InventoryController : TrackItWebController
	{

		#region Action Methods

		[Compress, RequiresDBSession]
		public JsonResult UnlockAsset(int id, Guid guid)
		{
			// Holds the exception raised in the try block so the finally block knows whether the
			// action already failed. If it did, a cleanup failure is only logged and the first
			// error propagates; if not, the cleanup failure is thrown instead.
			Exception exception = null;
			try
			{
				// A non-positive id skips the unlock entirely, but the finally block still
				// releases the guid and its pending attachments.
				if (id > 0)
				{
					using (DBSession dbSession = DatabaseSession.Connect())
					using (Inventory inventory = InventoryFactory.GetInstance(ClientCredentials))
					{
						Asset asset = Service.GetAsset(guid);

						// Unlocking is attempted only when the asset was locked; a false result
						// from the business layer becomes an InventoryException.
						if (asset.WasLocked && !inventory.UnlockAsset(DatabaseSession, asset))
						{
							throw new InventoryException(DataAccessErrorCode.EntityUnlockError, "Asset", asset.Id);
						}
					}
				}

				return JsonSuccessResult();
			}
			catch (Exception x)
			{
				exception = new JsonActionException(
					x, InventoryWebErrorCode.UnlockAsset, id);
				throw exception;
			}
			finally
			{
				// Runs whether the unlock succeeded or threw, so the service entry and the asset's
				// pending attachments for this guid are always released.
				try
				{
					Service.RemoveConnectedAsset(guid);
					AttachmentService.ClearPendingAttachments(guid, BaseAttachmentType.AssetAttachment);
				}
				catch (Exception x)
				{
					var exc = new JsonActionException(
						x, InventoryWebErrorCode.ClearPendingAttachments, guid);
					if (exception == null)
					{
						throw exc;
					}
					else
					{
						Log.Error(exc);
					}
				}
			}
		}

		[RequiresDBSession]
		public JsonResult HandleDepartmentChanged(string department, string departmentNumber, string newDepartment, Guid guid)
		{
			try
			{
				// The asset's department and department number are overwritten with the values the
				// client sent, so the update starts from what the client currently shows.
				var a = Service.GetAsset(guid);
				a.Department = new DepartmentInfo(department);
				a.DepartmentNumber = new DepartmentNumberInfo(departmentNumber);
				var dept = new DepartmentInfo(newDepartment);

				using (var dbSession = DatabaseSession.Connect())
				{
					DepartmentInfoCollection depts;
					DepartmentNumberInfoCollection deptNums;

					// The cache instance is disposed once both collections are read; only the
					// returned collections are used afterwards.
					using (var cache = CacheFactory.GetInstance(ClientCredentials))
					{
						depts = (DepartmentInfoCollection)cache.GetEntities(CachedEntityType.DepartmentInfoEntityType, ClientCredentials);
						deptNums = (DepartmentNumberInfoCollection)cache.GetEntities(CachedEntityType.DepartmentNumberInfoEntityType, ClientCredentials);
					}

					try
					{
						a.BeginEdit();
						using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
						{
							inventory.UpdateAssetDepartment(
								DatabaseSession,
								a,
								dept,
								depts,
								deptNums);
						}
						// The modified-fields list is built before the finally block calls
						// EndEdit, so it reflects the changes made inside this edit.
						return JsonSuccessResult(a.GetModifiedGeneralInfoFields());
					}
					finally
					{
						// EndEdit runs even when the update throws, so the asset never stays in
						// edit mode after a failed request.
						a.EndEdit();
					}
				}

			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.UpdateAssetDepartment, newDepartment);
			}
		}

		[RequiresDBSession]
		public JsonResult HandleDepartmentNumberChanged(string department, string departmentNumber, string newDepartmentNumber, Guid guid)
		{
			try
			{
				// Same flow as the department handler, except the business call receives the new
				// department number instead of a new department.
				var a = Service.GetAsset(guid);
				a.Department = new DepartmentInfo(department);
				a.DepartmentNumber = new DepartmentNumberInfo(departmentNumber);
				var deptNumber = new DepartmentNumberInfo(newDepartmentNumber);

				using (var dbSession = DatabaseSession.Connect())
				{
					DepartmentInfoCollection depts;
					DepartmentNumberInfoCollection deptNums;

					using (var cache = CacheFactory.GetInstance(ClientCredentials))
					{
						depts = (DepartmentInfoCollection)cache.GetEntities(CachedEntityType.DepartmentInfoEntityType, ClientCredentials);
						deptNums = (DepartmentNumberInfoCollection)cache.GetEntities(CachedEntityType.DepartmentNumberInfoEntityType, ClientCredentials);
					}

					try
					{
						a.BeginEdit();
						using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
						{
							inventory.UpdateAssetDepartmentNumber(
								DatabaseSession,
								a,
								deptNumber,
								depts,
								deptNums);
						}
						return JsonSuccessResult(a.GetModifiedGeneralInfoFields());
					}
					finally
					{
						a.EndEdit();
					}
				}
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.UpdateAssetDepartmentNumber, newDepartmentNumber);
			}
		}

		/// <summary>
		/// Only sets the location on the asset held in the service; no database session or business
		/// call is involved here.
		/// </summary>
		public JsonResult HandleLocationChanged(string newLocation, Guid guid)
		{
			try
			{
				var a = Service.GetAsset(guid);
				a.Location = new LocationInfo(newLocation);
				return JsonSuccessResult();
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.UpdateAssetLocation, newLocation);
			}
		}

		[RequiresDBSession]
		public JsonResult HandleUserChanged(int? userId, int? newUserId, string newUserName, Guid guid)
		{
			try
			{
				Asset a = Service.GetAsset(guid);

				using (var dbSession = DatabaseSession.Connect())
				{
					User user = null;
					UserInfo newUser = null;

					using (var admin = AdministrationFactory.GetInstance(ClientCredentials))
					{
						// When userId is null, user stays null and the asset's current user is
						// cleared before the update.
						if (userId.HasValue)
						{
							user = admin.GetUser(DatabaseSession, userId);
						}
						// When newUserId is null, null is passed to UpdateAssetAssociatedUser as
						// the new user.
						if (newUserId.HasValue)
						{
							newUser = admin.GetUserInfo(DatabaseSession, newUserId);
						}
					}

					// The previous user is assigned before BeginEdit, so it is the starting value
					// the edit works from rather than part of the change.
					a.User = user;
					DepartmentInfoCollection depts;
					DepartmentNumberInfoCollection deptNums;
					LocationInfoCollection locs;

					// Locations are loaded in addition to departments and department numbers
					// because the user update receives all three collections.
					using (var cache = CacheFactory.GetInstance(ClientCredentials))
					{
						depts = (DepartmentInfoCollection)cache.GetEntities(CachedEntityType.DepartmentInfoEntityType, ClientCredentials);
						deptNums = (DepartmentNumberInfoCollection)cache.GetEntities(CachedEntityType.DepartmentNumberInfoEntityType, ClientCredentials);
						locs = (LocationInfoCollection)cache.GetEntities(CachedEntityType.LocationInfoEntityType, ClientCredentials);
					}

					try
					{
						a.BeginEdit();
						using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
						{
							inventory.UpdateAssetAssociatedUser(
								DatabaseSession,
								a,
								newUser,
								locs,
								depts,
								deptNums);
						}
						return JsonSuccessResult(a.GetModifiedGeneralInfoFields());
					}
					finally
					{
						a.EndEdit();
					}
				}
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.UpdateAssetUser, newUserName);
			}
		}

		[Cache(Duration = 300), Compress]
		public ImageResult GetAssetTypeImage(int id)
		{
			byte[] data = null;
			// Any failure, including a lookup failure for the id, is logged and answered with the
			// default image, so this action never returns an error. The attribute caches the
			// result for 300 seconds.
			try
			{
				var a = CachedAssetTypes.FindAssetTypeById(id);
				if (a.Image != null)
				{
					data = a.Image.ImageData;
				}
				else
				{
					data = DefaultAssetTypeImageData;
				}
			}
			catch (Exception x)
			{
				Log.Error(x, "Cannot retrieve image for asset type {0}.", id);
				data = DefaultAssetTypeImageData;
			}
			return new ImageResult(data, "image/x-icon");
		}

		[Compress]
		public JsonResult GetCapturedFileNamesLookup(Guid guid)
		{
			try
			{
				var asset = Service.GetAsset(guid);
				var fileCaptures = GetFileCaptures(asset);

				// Each capture becomes a Value/Text pair of its id and file name, and total
				// carries the number of captures.
				return JsonSuccessResult(new
					{
						fileCaptures = fileCaptures.Select(fc => new { Value = fc.Id, Text = fc.FileName }),
						total = fileCaptures.Count
					});
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.GetCapturedFileNames);
			}
		}

		[Compress]
		public ContentResult GetCapturedFileContent(Guid guid, int id)
		{
			var report = String.Empty;

			try
			{
				var asset = Service.GetAsset(guid);
				var fileCaptures = GetFileCaptures(asset);

				// Single throws when no capture, or more than one, has this id; the catch blocks
				// turn that into an HTML error report.
				report = fileCaptures.Single(fc => fc.Id == id).Data;

				if (!String.IsNullOrEmpty(report))
				{
					report = FormatMultiLineString(report);
				}
			}
			catch (JsonActionException x)
			{
				report = BuildErrorHtmlReport(x);
			}
			catch (Exception x)
			{
				report = BuildErrorHtmlReport(new JsonActionException(x, InventoryWebErrorCode.GetCapturedFileContent));
			}

			return Content(report);
		}

		[
			RequiresDBSession,
			Compress, Cache(Duration = 300)]
		public JsonResult GetAllAssetTypesTree(int? rootAssetTypeId)
		{
			object treeHierarchy;
			try
			{
				using (var dbSession = DatabaseSession.Connect())
				{
					// With a root id, cached asset types whose id matches are used as roots;
					// without one, the root types are read from the database.
					if (rootAssetTypeId.HasValue)
					{
						IEnumerable<AssetType> rootAssetTypes = CachedAssetTypes.Where(s => s.Id == rootAssetTypeId);
						treeHierarchy = FormatAssetTypeHierarchy(rootAssetTypes);
					}
					else
					{
						using (var inv = InventoryFactory.GetInstance(ClientCredentials))
						{
							var rootAssetTypes = inv.GetRootAssetTypes(DatabaseSession);
							treeHierarchy = FormatAssetTypeHierarchy(rootAssetTypes);
						}
					}
				}
				return JsonSuccessResult(treeHierarchy);
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.GetAssetTypeTree);
			}
		}

		[
			Cache(Duration = 300),
			Compress,
			RequiresDBSession
		]
		public JsonResult GetAssetTypesTreeForMobile(int? rootAssetTypeId)
		{
			try
			{
				// The tree is flattened into a single list starting at depth 0, and its length is
				// sent as count.
				var treeHierarchy = new ArrayList();
				using (var dbSession = DatabaseSession.Connect())
				{
					if (rootAssetTypeId.HasValue)
					{
						IEnumerable<AssetType> rootAssetTypes = CachedAssetTypes.Where(s => s.Id == rootAssetTypeId);
						FlattenAssetTypeHierarchy(rootAssetTypes, treeHierarchy, 0);
					}
					else
					{
						using (var inv = InventoryFactory.GetInstance(ClientCredentials))
						{
							var rootAssetTypes = inv.GetRootAssetTypes(DatabaseSession);
							FlattenAssetTypeHierarchy(rootAssetTypes, treeHierarchy, 0);
						}
					}
				}
				return JsonSuccessResult(new { treeHierarchy = treeHierarchy, count = treeHierarchy.Count });
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.GetAssetTypeTree);
			}
		}

		[Compress, RequiresDBSession]
		public JsonResult GetAssetAuditTrail(int id)
		{
			try
			{
				using (var dbSession = DatabaseSession.Connect())
				using (var inv = InventoryFactory.GetInstance(ClientCredentials))
				{
					var entries = inv.GetAllAssetAutoLogEntries(DatabaseSession, id);

					// Entries are grouped by creation time and principal name, so each group
					// stands for one save. For example, three entries with the same time and
					// principal become one branch.
					var entryGroups = entries
						.GroupBy(entry => new { entry.CreatedTime, entry.PrincipalName });

					var branches = entryGroups
						.Select(g => new {
							commitTime = g.Key.CreatedTime,
							committer = g.Key.PrincipalName,
							data = FormatAuditTrailItems(g.ToList(), null)
						});

					// Groups whose formatted items come out empty are dropped from the result.
					var data = branches.Where(branch => branch.data.Count > 0);

					return JsonSuccessResult(data.ToArray());
				}
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.GetAssetAuditTrail, id);
			}
		}

		public JsonResult DeleteTrackedItems(Guid guid)
		{
			try
			{
				var serializer = new JavaScriptSerializer();
				// The item ids arrive as a JSON array in the ids request parameter.
				var itemIds = serializer.Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids", null));
				var connectedAsset = Service.GetConnectedAsset(guid);
				var asset = connectedAsset.Object;
				// Uses the database session stored with the connected asset rather than the
				// controller's DatabaseSession.
				var dbSession = connectedAsset.DBSession;

				using (var dbSessionLocal = dbSession.Connect())
				using (var inv = InventoryFactory.GetInstance(ClientCredentials))
				{
					var items = asset.Items.Where(item => itemIds.Contains(item.Id));
					// ToArray materialises the matches first; without it, removing items from
					// asset.Items while the lazy Where query enumerates that same collection would
					// change the collection during enumeration.
					foreach (var item in items.ToArray())
					{
						// Pseudo items are removed from the asset's collection directly; all other
						// items are soft-deleted through the inventory layer.
						if (item.Source == ItemSource.Pseudo)
						{
							if (asset.Items.Contains(item))
							{
								asset.Items.Remove(item);
							}
						}
						else
						{
							inv.SoftDeleteItem(item);
						}
					}

					return JsonSuccessResult();
				}
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.DeleteTrackedItem);
			}
		}

		public JsonResult RestoreTrackedItems(Guid guid)
		{
			try
			{
				var serializer = new JavaScriptSerializer();
				var itemIds = serializer.Deserialize<IdCollection>(GetRequestParam<string>(Request, "ids", null));
				// Only items in the asset's deleted-items collection can be restored; ids that do
				// not match any of them are ignored.
				ItemCollection deletedItems = Service.GetAsset(guid).GetDeletedItems();

				var itemsToRestore = deletedItems.Where(item => itemIds.Contains(item.Id));

				// No database session is connected here; each matching item is passed to
				// RestoreDeletedItem in turn.
				using ( var inventory = InventoryFactory.GetInstance(ClientCredentials) )
				{
					foreach (var item in itemsToRestore)
					{
						inventory.RestoreDeletedItem(item);
					}

					return JsonSuccessResult();
				}
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.RestoreTrackedItem);
			}
		}

		[Compress]
		public JsonResult NewTrackedItem(Guid guid, int productId)
		{
			try
			{
				ConnectedAsset connectedAsset = Service.GetConnectedAsset(guid);
				var asset = connectedAsset.Object;
				var dbSession = connectedAsset.DBSession;

				using (var dbSessionLocal = dbSession.Connect())
				using (var inventory = InventoryFactory.GetInstance(ClientCredentials))
				{
					// The product is loaded through the connected asset's own session and detached
					// from it before the new item is created from it for the asset.
					Product productValue = inventory.GetProduct(dbSession, productId);
					dbSession.Detach(productValue);

					Item newItem = inventory.CreateItemFromProduct(dbSession, asset, productValue);
					// The new item is returned to the client wrapped in an ItemDTO.
					return JsonSuccessResult(new { item = new ItemDTO(newItem) });
				}
			}
			catch (Exception x)
			{
				throw new JsonActionException(x, InventoryWebErrorCode.NewTrackedItem);
			}
		}

		#endregion Action Methods
	}
}
