/*
 * Serves the library-item form and list as JSON actions, plus two PDF reports. Editing follows a
 * lifecycle: OpenLibraryItem or NewLibraryItem opens a fresh DBSession, builds a LibraryItemDTO
 * and stores the item together with that session in the service under the DTO's Guid. Later form
 * calls (department, user and date changes, check in or out, save) look that pair up by Guid,
 * reconnect the same session for the request and change the same in-memory item, and
 * UnlockLibraryItem ends the lifecycle by removing the entry. Preview, bulk delete and bulk
 * check-in instead use the request's DatabaseSession, and the bulk actions run inside one
 * transaction. JSON actions turn failures raised inside their try blocks into JsonActionException
 * tagged with a LibraryWebErrorCode, while the report actions return an HTML error report as their
 * content.
 */
namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    #region Imports

    using System;
    using System.Linq;
    using System.Web.Helpers;
    using System.Web.Mvc;
    using System.Web.Script.Serialization;
    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.Framework.Common;
    using TrackIt.Application.Web.Framework.Mvc;
    using TrackIt.Application.Web.Framework.Mvc.Attribute;
    using TrackIt.Application.Web.TrackItWeb.Models.Library;
    using TrackIt.Business.Administration;
    using TrackIt.Business.Cache;
    using TrackIt.Business.Library;
    using TrackIt.Core.BOM;
    using TrackIt.Core.BOM.Administration;
    using TrackIt.Core.BOM.Library;
    using TrackIt.Core.DataAccess;
    using TrackIt.Core.Security;
    using TrackIt.Framework.ErrorHandling;
    using TrackIt.Utility.Common;

    #endregion

    public class LibraryController : TrackItWebController
    {
        /// <summary>
        /// Creates an instance of <c>LibraryControllerService</c>.
        /// </summary>
        /// <returns>An instance of <c>LibraryControllerService</c>.</returns>
        protected override TrackItControllerService CreateService()
        {
            // The service built here holds the Guid-keyed store of connected library items that
            // the actions below reach through the Service property.
            return new LibraryControllerService(this);
        }

        /// <summary>
        /// Hides the base property only to cast it. The cast relies on base.Service being the
        /// object produced by CreateService; any other service type would throw
        /// InvalidCastException on first use.
        /// </summary>
        private new LibraryControllerService Service
        {
            get { return (LibraryControllerService)base.Service; }
        }

        /// <summary>
        /// Returns the library item comments, shortened to 500 characters.
        /// </summary>
        /// <param name="id">The library item primary key.</param>
        /// <returns>Library item comments.</returns>
        [RequiresDBSession]
        [Compress]
        public JsonResult GetLibraryItemPreviewComments(int id)
        {
            try
            {
                // Uses the request-scoped DatabaseSession provided under RequiresDBSession, so a
                // preview needs no open form and touches no stored connected item.
                using (var db = DatabaseSession.Connect())
                {
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        var libraryItem = library.GetResourceAllocation(DatabaseSession, id);
                        // The 500-character limit matches the summary; the other Shorten arguments
                        // are passed as they stand. The anonymous object gives the client a single
                        // Comments property.
                        return JsonSuccessResult(new { Comments = StringUtility.Shorten(libraryItem.Comments, 500, 5, "...") });
                    }
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.GetLibraryItemPreviewComments, id);
            }
        }

        /// <summary>
        /// Opens the library item for edition.
        /// </summary>
        /// <param name="id">The library item id to open for edition.</param>
        /// <returns>Library item full data.</returns>
        [RequiresDBSession]
        [Compress]
        public JsonResult OpenLibraryItem(int id)
        {
            try
            {
                // A new session rather than the request's DatabaseSession, because this session is
                // stored with the item and reused by every later call for the same form; the using
                // block only keeps it connected for this request.
                var db = DBSession.OpenNew(ClientCredentials);
                using (db.Connect())
                {
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // The third argument true is the same flag used in UnlockLibraryItem and
                        // CheckInLibraryItems, where WasLocked is read from the returned item
                        // afterwards.
                        var libraryItem = library.GetResourceAllocation(db, id, true);
                        var dto = new LibraryItemDTO(db, libraryItem);
                        // The client must send dto.Guid back to each later form action; until
                        // UnlockLibraryItem removes it, the entry keeps the item and its session
                        // alive in the service.
                        Service.StoreConnectedLibraryItem(dto.Guid, new ConnectedLibraryItem(db, libraryItem));
                        return JsonSuccessResult(dto);
                    }
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.OpenLibraryItem);
            }
        }

        /// <summary>
        /// Unlock a library item.
        /// </summary>
        /// <param name="guid">The library item connection <c>Guid</c>.</param>
        /// <returns>A JSON result.</returns>
        public JsonResult UnlockLibraryItem(Guid guid)
        {
            try
            {
                // The lookup sits inside the try, so an unknown Guid is reported as an
                // UnlockLibraryItem error, and the finally block still removes the entry.
                var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
                var id = connectedLibraryItem.Object.Id;
                var db = connectedLibraryItem.DBSession;
                // An Id of zero or less skips all database work, so for such an item only the
                // stored entry is dropped.
                if (id > 0)
                {
                    using (db.Connect())
                    {
                        using (var library = LibraryFactory.GetInstance(ClientCredentials))
                        {
                            // The item is fetched again from the stored session rather than taken
                            // from the cache entry, so WasLocked reflects this fetch.
                            var libraryItem = library.GetResourceAllocation(db, id, true);
                            var libraryItemPermissions = library.GetResourceAllocationPermission(db, id);
                            // Throws only when all three hold: the item was locked, unlocking
                            // failed and the user may modify it. A failed unlock on an item the
                            // user cannot modify is ignored and the call still succeeds.
                            if (libraryItem.WasLocked && !library.UnlockResourceAllocation(db, libraryItem) && libraryItemPermissions.CanBeModified)
                            {
                                throw new LibraryException(DataAccessErrorCode.EntityUnlockError, "LibraryItem", libraryItem.Id);
                            }
                        }
                    }
                }

                return JsonSuccessResult();
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.UnlockLibraryItem, guid);
            }
            finally
            {
                // Runs on success and failure alike, so after this call the Guid is no longer
                // usable and the form must be opened again.
                Service.RemoveConnectedLibraryItem(guid);
            }
        }

        /// <summary>
        /// Save the library item changes.
        /// </summary>
        /// <returns>A JSON result.</returns>
        [ValidateInput(false)]
        [Compress]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult SaveLibraryItem()
        {
            try
            {
                // The DTO arrives as a raw JSON string in the libraryItemDTO form field;
                // ValidateInput(false) lets markup inside it through request validation.
                var libraryItemDTO = Json.Decode<LibraryItemDTO>(this.Request["libraryItemDTO"]);
                using (var library = LibraryFactory.GetInstance(ClientCredentials))
                {
                    // The DTO's Guid selects the stored item and session, so the item must have
                    // been opened or created first in this service.
                    var existingItem = Service.GetConnectedLibraryItem(libraryItemDTO.Guid);
                    var libraryItem = existingItem.Object;
                    var db = existingItem.DBSession;
                    using (db.Connect())
                    {
                        // Form values are copied onto the stored item before the transaction
                        // starts, so a failure while persisting still leaves the item changed in
                        // memory.
                        libraryItemDTO.UpdateLibraryItem(db, libraryItem);
                        try
                        {
                            db.BeginTransaction();
                            // Persisting and releasing the pending status both happen before the
                            // commit, so a failure in either rolls back the whole save.
                            library.PersistResourceAllocation(db, libraryItem);

                            // Release pending time associated to library items
                            libraryItem.ReleasePendingStatus();

                            db.CommitTransaction();
                            // The lock is taken after the commit and outside the transaction, so
                            // the item stays held for further edits in the same form.
                            library.LockResourceAllocation(db, libraryItem);
                        }
                        catch (Exception)
                        {
                            // Rolls back the stored session's transaction, not the request's
                            // DatabaseSession, then rethrows so the outer catch wraps the error.
                            RollbackTransaction(db);
                            throw;
                        }

                        // The same DTO is refreshed from the saved item and sent back, so the
                        // client receives the values as they stand after persisting.
                        libraryItemDTO.SetValues(db, libraryItem);
                        return JsonSuccessResult(new { LibraryItemDTO = libraryItemDTO });
                    }
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.SaveLibraryItem);
            }
        }

        /// <summary>
        /// Creates a library item to be used by the library item form. 
        /// If a library item subform doesn't have a department, 
        /// the library item user department and department number
        /// must be used to retrieve the department and department number
        /// entities to be used by the library item subform.
        /// </summary>
        /// <returns>A JSON result.</returns>
        [Compress]
        public JsonResult NewLibraryItem()
        {
            try
            {
                // Like OpenLibraryItem, a dedicated session is opened because it is stored with
                // the new item and reused by later form calls.
                var db = DBSession.OpenNew(ClientCredentials);
                using (db.Connect())
                {
                    ResourceAllocation libraryItem;
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // The library instance is disposed right after building the item; the DTO
                        // and store entry are created outside that block.
                        libraryItem = library.BuildLibraryItem(true);
                    }

                    var dto = new LibraryItemDTO(db, libraryItem);
                    // Stores the new item under the DTO's Guid, so the subsequent save, change and
                    // unlock calls find it the same way as an opened item.
                    Service.StoreConnectedLibraryItem(dto.Guid, new ConnectedLibraryItem(db, libraryItem));
                    return JsonSuccessResult(dto);
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.NewLibraryItem);
            }
        }

        /// <summary>
        /// Deletes a list of library items.
        /// </summary>
        /// <param name="ids">The ids of library items to be deleted.</param>
        /// <returns>A JSON object with the deletion outcome.</returns>
        [RequiresDBSession]
        public JsonResult DeleteLibraryItems(IdCollection ids)
        {
            try
            {
                using (var db = DatabaseSession.Connect())
                {
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // The delete runs inside one transaction on the request session, and the
                        // catch below rolls it back if anything throws.
                        DatabaseSession.BeginTransaction();
                        var outcome = library.DeleteLibraryItems(DatabaseSession, ids);
                        DatabaseSession.CommitTransaction();
                        // The outcome maps each id to a DeleteLibraryItemFailureReason and is
                        // split into five id lists. For example, an outcome of 4 with None and 7
                        // with NotFound yields DeletedResourceAllocationsIds [4] and
                        // NotFoundResourceAllocationsIds [7]; an id with any other reason appears
                        // in no list.
                        return JsonSuccessResult(new
                        {
                            PermissionDeniedResourceAllocationsIds = from o in outcome where o.Value == DeleteLibraryItemFailureReason.NoModifyPermission select o.Key,
                            DeletedResourceAllocationsIds = from o in outcome where o.Value == DeleteLibraryItemFailureReason.None select o.Key,
                            NotDeletedResourceAllocationsByLockIds = from o in outcome where o.Value == DeleteLibraryItemFailureReason.ObjectAlreadyLocked select o.Key,
                            NotDeletedResourceAllocationsByStatusIds = from o in outcome where o.Value == DeleteLibraryItemFailureReason.InvalidStatus select o.Key,
                            NotFoundResourceAllocationsIds = from o in outcome where o.Value == DeleteLibraryItemFailureReason.NotFound select o.Key
                        });
                    }
                }
            }
            catch (Exception e)
            {
                // Rolls back the request session's transaction; exceptions raised before
                // BeginTransaction also pass through this call.
                RollbackTransaction();
                throw new JsonActionException(e, LibraryWebErrorCode.DeleteLibraryItems);
            }
        }

        /// <summary>
        /// Handle when a library item department changes.
        /// </summary>
        /// <param name="guid">The library item connected <c>Guid</c>.</param>
        /// <param name="department">The library item's new department.</param>
        /// <returns>Returns a JSON object with the user's department and department number values.</returns>
        [HttpPost]
        [ValidateInput(false)]
        public JsonResult HandleLibraryItemDepartmentChanged(Guid guid, string department)
        {
            try
            {
                // Works on the stored item in place, so the department change stays on it for a
                // later SaveLibraryItem.
                var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
                var resourceAllocation = connectedLibraryItem.Object;
                var db = connectedLibraryItem.DBSession;
                using (db.Connect())
                {
                    // The raw department name from the request is wrapped as is and is not checked
                    // against the cached list here.
                    var newDepartment = new DepartmentInfo(department);
                    DepartmentInfoCollection departments;
                    DepartmentNumberInfoCollection departmentNumbers;
                    // Both cached lists are loaded and the cache instance disposed before the
                    // library call that uses them.
                    using (var cache = CacheFactory.GetInstance(ClientCredentials))
                    {
                        departments = (DepartmentInfoCollection)cache.GetEntities(CachedEntityType.DepartmentInfoEntityType, ClientCredentials);
                        departmentNumbers = (DepartmentNumberInfoCollection)cache.GetEntities(CachedEntityType.DepartmentNumberInfoEntityType, ClientCredentials);
                    }

                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // This call may set both the department and department number on
                        // AllocatedToInformation, which is why both values are returned.
                        library.HandleResourceAllocationDepartmentChanged(db, resourceAllocation, newDepartment, departments, departmentNumbers);
                    }

                    // A null department or department number is sent as an empty string so the
                    // form fields are cleared rather than left stale.
                    return JsonSuccessResult(
                        new
                        {
                            Department = resourceAllocation.AllocatedToInformation.Department == null ? string.Empty : resourceAllocation.AllocatedToInformation.Department.Name,
                            DepartmentNumber = resourceAllocation.AllocatedToInformation.DepartmentNumber == null ? string.Empty : resourceAllocation.AllocatedToInformation.DepartmentNumber.Number
                        });
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.DepartmentChanged);
            }
        }

        /// <summary>
        /// Handle when a library item department number changes.
        /// </summary>
        /// <param name="guid">The library item connected <c>Guid</c>.</param>
        /// <param name="departmentNumber">The library item's new department number.</param>
        /// <returns>Returns a JSON object with the user's department and department number values.</returns>
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleLibraryItemDepartmentNumberChanged(Guid guid, string departmentNumber)
        {
            try
            {
                var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
                var resourceAllocation = connectedLibraryItem.Object;
                var db = connectedLibraryItem.DBSession;
                using (db.Connect())
                {
                    // The raw department number from the request is wrapped as is, mirroring the
                    // department handler above.
                    var newDepartmentNumber = new DepartmentNumberInfo(departmentNumber);
                    DepartmentInfoCollection departments;
                    DepartmentNumberInfoCollection departmentNumbers;
                    using (var cache = CacheFactory.GetInstance(ClientCredentials))
                    {
                        departments = (DepartmentInfoCollection)cache.GetEntities(CachedEntityType.DepartmentInfoEntityType, ClientCredentials);
                        departmentNumbers = (DepartmentNumberInfoCollection)cache.GetEntities(CachedEntityType.DepartmentNumberInfoEntityType, ClientCredentials);
                    }

                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // As with the department handler, both department and department number
                        // may change here, so both are returned below.
                        library.HandleResourceAllocationDepartmentNumberChanged(db, resourceAllocation, newDepartmentNumber, departments, departmentNumbers);
                    }

                    return JsonSuccessResult(
                        new
                        {
                            Department = resourceAllocation.AllocatedToInformation.Department == null ? string.Empty : resourceAllocation.AllocatedToInformation.Department.Name,
                            DepartmentNumber = resourceAllocation.AllocatedToInformation.DepartmentNumber == null ? string.Empty : resourceAllocation.AllocatedToInformation.DepartmentNumber.Number
                        });
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.DepartmentNumberChanged);
            }
        }

        /// <summary>
        /// Handle when a library item check out date changes.
        /// </summary>
        /// <param name="guid">The library item connected <c>Guid</c>.</param>
        /// <returns>Returns a JSON object with the updated check out date field.</returns>
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleLibraryItemCheckOutDateChanged(Guid guid)
        {
            try
            {
                var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
                var resourceAllocation = connectedLibraryItem.Object;
                // The date arrives as a JSON string in the checkOutDate parameter and is null when
                // the parameter is absent.
                var checkOutDateJson = GetRequestParam<string>(Request, "checkOutDate", null);
                var serializer = new JavaScriptSerializer();
                // Deserializing to DateTime? means a JSON null clears the check-out date on the
                // item.
                var checkOutDate = serializer.Deserialize<DateTime?>(checkOutDateJson);
                var db = connectedLibraryItem.DBSession;
                // The DTO is built from the item before the change so the edit helper can record
                // its original values.
                var libraryItemDTO = new LibraryItemDTO(db, resourceAllocation);
                var editable = new WrapperClassEditableObjectHelper(libraryItemDTO);
                // BeginEdit snapshots the DTO; after the new date is applied and SetValues
                // refreshes the DTO, GetModifiedValues yields the fields that differ from the
                // snapshot.
                editable.BeginEdit();
                try
                {
                    using (db.Connect())
                    {
                        resourceAllocation.CheckOutDate = checkOutDate;
                        libraryItemDTO.SetValues(db, resourceAllocation);
                        // Only fields whose values changed are returned, together with the
                        // CheckOutDate field name, so the client updates just those.
                        return JsonSuccessResult(GetJsonUpdatedFields(
                            editable.GetModifiedValues(),
                            "CheckOutDate"));
                    }
                }
                finally
                {
                    // EndEdit runs in finally so the edit helper is closed even when applying the
                    // date or building the result fails.
                    editable.EndEdit();
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.DepartmentNumberChanged);
            }
        }

        /// <summary>
        /// Check out the library item.
        /// </summary>
        /// <param name="guid">The library item connected <c>Guid</c>.</param>
        /// <returns>Returns a JSON object with the library item status, status text and check out date.</returns>
        [Compress]
        public JsonResult CheckOutLibraryItem(Guid guid)
        {
            // These lookups run before the try block, so an unknown Guid raises its exception
            // without the CheckOutLibraryItem error code.
            var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
            var libraryItem = connectedLibraryItem.Object;
            var db = connectedLibraryItem.DBSession;
            try
            {
                using (db.Connect())
                {
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // Changes the stored item in memory; the same object is later persisted by
                        // SaveLibraryItem.
                        library.CheckOut(libraryItem);
                    }

                    // A new DTO is built after the check-out so status, status text and check-out
                    // date come from the updated item.
                    var dto = new LibraryItemDTO(db, libraryItem);
                    return JsonSuccessResult(
                        new
                        {
                            Status = dto.Status,
                            StatusText = dto.StatusText,
                            CheckOutDate = dto.CheckOutDate
                        });
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.CheckOutLibraryItem);
            }
        }

        /// <summary>
        /// Check in the library item.
        /// </summary>
        /// <param name="guid">The library item connected <c>Guid</c>.</param>
        /// <returns>Returns a JSON object with library item status, status text, check out date, due date, user full name, phone number, location, department and department number.</returns>
        [Compress]
        public JsonResult CheckInLibraryItem(Guid guid)
        {
            var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
            var libraryItem = connectedLibraryItem.Object;
            var db = connectedLibraryItem.DBSession;
            try
            {
                using (db.Connect())
                {
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // Check-in changes more of the item than check-out, so the DTO built
                        // afterwards supplies user, phone, location and department fields as well
                        // as status.
                        library.CheckIn(libraryItem);
                    }

                    var dto = new LibraryItemDTO(db, libraryItem);
                    return JsonSuccessResult(
                        new
                        {
                            Status = dto.Status,
                            StatusText = dto.StatusText,
                            CheckOutDate = dto.CheckOutDate,
                            DueDate = dto.DueDate,
                            UserFullName = dto.UserFullName,
                            PhoneNumber = dto.PhoneNumber,
                            Location = dto.Location,
                            Department = dto.Department,
                            DepartmentNumber = dto.DepartmentNumber
                        });
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.CheckInLibraryItem);
            }
        }

        /// <summary>
        /// Check in the library items.
        /// </summary>
        /// <param name="ids">The library item ids.</param>
        /// <returns>Returns a JSON object with list of library items grouped by status.</returns>
        [RequiresDBSession]
        [Compress]
        public JsonResult CheckInLibraryItems(IdCollection ids)
        {
            try
            {
                using (var db = DatabaseSession.Connect())
                {
                    // One transaction covers every id. Only ObjectNotFoundException is handled per
                    // id; any other exception reaches the outer catch and rolls back all check-ins
                    // made so far.
                    DatabaseSession.BeginTransaction();
                    var checkedInItems = new IdCollection();
                    var notFoundItems = new IdCollection();
                    var notLockedItems = new IdCollection();
                    var invalidatedItems = new IdCollection();
                    var statusNotValidForCheckInItems = new IdCollection();
                    using (var library = LibraryFactory.GetInstance(ClientCredentials))
                    {
                        // Permissions for all ids are fetched in one call before the loop.
                        var permissions = library.GetResourceAllocationPermissions(DatabaseSession, ids);
                        foreach (var id in ids)
                        {
                            try
                            {
                                // An id with no permission entry is not treated as denied and
                                // carries on to the fetch; SingleOrDefault throws if two entries
                                // share an id, which aborts the whole batch.
                                var permission = permissions.SingleOrDefault(p => p.Id == id);
                                if (permission != null && !permission.CanBeModified)
                                {
                                    invalidatedItems.Add(id);
                                    continue;
                                }

                                // A missing item throws ObjectNotFoundException here, which the
                                // inner catch records in notFoundItems.
                                var libraryItem = library.GetResourceAllocation(DatabaseSession, id, true);

                                // Items this fetch did not lock, or that were already locked by
                                // the same user, go to notLockedItems and are not unlocked, so a
                                // lock held elsewhere is left in place.
                                if (!libraryItem.WasLocked || libraryItem.WasAlreadyLockedBySelf)
                                {
                                    notLockedItems.Add(id);
                                }
                                else
                                {
                                    // The item was found, needs to be unlock and don't have an invalid status
                                    if (libraryItem.Status != ResourceAllocationStatus.Available)
                                    {
                                        library.CheckIn(libraryItem);

                                        // Release pending time associated to library item.
                                        libraryItem.ReleasePendingStatus();
                                        checkedInItems.Add(id);
                                    }
                                    else
                                    {
                                        statusNotValidForCheckInItems.Add(id);
                                    }

                                    // Unlocking runs for both checked-in and invalid-status items,
                                    // releasing the lock this loop took.
                                    library.UnlockResourceAllocation(DatabaseSession, libraryItem);
                                }
                            }
                            catch (ObjectNotFoundException)
                            {
                                // Only this id is skipped; the loop continues and the transaction
                                // still commits the others.
                                notFoundItems.Add(id);
                            }
                        }
                    }

                    // Commits once after the loop, so each id ends up in exactly one result list
                    // unless an unhandled exception aborts the batch.
                    DatabaseSession.CommitTransaction();
                    return JsonSuccessResult(new { CheckedInItems = checkedInItems, NotLockedItems = notLockedItems, NotFoundItems = notFoundItems, InvalidatedItems = invalidatedItems, StatusNotValidForCheckInItems = statusNotValidForCheckInItems });
                }
            }
            catch (Exception e)
            {
                RollbackTransaction();
                throw new JsonActionException(e, LibraryWebErrorCode.CheckInLibraryItems);
            }
        }

        /// <summary>
        /// Handle when a library item user changes.
        /// </summary>
        /// <param name="guid">The library item connected <c>Guid</c>.</param>
        /// <param name="userFullName">The library item's new user.</param>
        /// <returns>Returns a JSON object with the user's phone number, location, department and department number values.</returns>
        [ValidateInput(false)]
        [Compress]
        public JsonResult HandleLibraryItemUserChanged(Guid guid, string userFullName)
        {
            var connectedLibraryItem = Service.GetConnectedLibraryItem(guid);
            var libraryItem = connectedLibraryItem.Object;
            var db = connectedLibraryItem.DBSession;
            try
            {
                using (db.Connect())
                {
                    try
                    {
                        // The administration instance uses the stored session's credentials rather
                        // than the controller's ClientCredentials.
                        using (var administration = AdministrationFactory.GetInstance(db.Credentials))
                        {
                            // An empty or null name clears the user without a lookup; a name that
                            // matches no user is cleared by the catch below, so the item never
                            // keeps its previous user after this call.
                            libraryItem.User = !string.IsNullOrEmpty(userFullName) ? administration.GetUserByFullName(db, userFullName) : null;
                        }
                    }
                    catch (ObjectNotFoundException)
                    {
                        libraryItem.User = null;
                    }

                    // The DTO derives phone, location and department values from the new user, or
                    // their empty state when the user is null.
                    var dto = new LibraryItemDTO(db, libraryItem);
                    return JsonSuccessResult(
                        new
                        {
                            PhoneNumber = dto.PhoneNumber,
                            Location = dto.Location,
                            Department = dto.Department,
                            DepartmentNumber = dto.DepartmentNumber
                        });
                }
            }
            catch (Exception e)
            {
                throw new JsonActionException(e, LibraryWebErrorCode.UserChanged);
            }
        }

        /// <summary>
        /// Gets the library item status report.
        /// </summary>
        /// <returns>The report content.</returns>
        [Compress]
        public ContentResult PrintLibraryItemStatus()
        {
            string content;
            IdCollection ids = null;
            try
            {
                // An unauthorized caller gets an AuthorizationException that the catch turns into
                // an HTML error report rather than an HTTP error.
                if (!UserSecurity.IsAuthorized(ClientCredentials, LibrarySecurableOperations.View, SecurableOperationPermission.Execute))
                {
                    throw new AuthorizationException();
                }

                // ids is assigned inside the try but declared outside it, so the error report
                // receives whatever was decoded, or null if the failure came earlier.
                ids = Json.Decode<IdCollection>(GetRequestParam<string>(Request, "ids", null));
                var report = new ReportControllerService(this);
                // The report file and the key field LIBRARY.LIB_ID are passed with the ids, which
                // select the rows of the status report.
                content = report.CreateEmbeddedPdfReport("LI_R19LibraryItemStatus.rpt", "LIBRARY.LIB_ID", ids);
            }
            catch (Exception e)
            {
                // Errors become report content instead of an exception, so the caller always
                // receives a response body it can display.
                content = BuildErrorHtmlReport(e, LibraryWebErrorCode.PrintLibraryItemReport, ids);
            }

            return Content(content);
        }

        /// <summary>
        /// Gets the library item history report.
        /// </summary>
        /// <returns>The report content.</returns>
        [Compress]
        public ContentResult PrintLibraryItemHistory()
        {
            string content;
            IdCollection ids = null;
            try
            {
                // Same authorization check as the status report, failing into an HTML error
                // report.
                if (!UserSecurity.IsAuthorized(ClientCredentials, LibrarySecurableOperations.View, SecurableOperationPermission.Execute))
                {
                    throw new AuthorizationException();
                }

                ids = Json.Decode<IdCollection>(GetRequestParam<string>(Request, "ids", null));
                var report = new ReportControllerService(this);
                // Uses the history report file and filters on LIBHIST.LIB_ID, so the same library
                // ids select history rows instead of status rows.
                content = report.CreateEmbeddedPdfReport("LI_R54LibraryHistory.rpt", "LIBHIST.LIB_ID", ids);
            }
            catch (Exception e)
            {
                content = BuildErrorHtmlReport(e, LibraryWebErrorCode.PrintLibraryItemReport, ids);
            }

            return Content(content);
        }
    }
}
