using System;
using System.Collections.Generic;
using System.Linq;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;

namespace TrackIt.Business.Library
{
    /// <summary>
    /// The library business service: library items, their check-outs and check-ins.
    /// </summary>
    public class Library : IDisposable
    {
        private const string EntityName = "LibraryItem";

        public Library(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        #region Library items

        /// <summary>
        /// Builds a library item that is not stored yet.
        /// </summary>
        /// <param name="initializeDefaults">Whether the item starts on the shelf (available) with
        /// empty allocated-to details; otherwise it is left bare.</param>
        public ResourceAllocation BuildLibraryItem(bool initializeDefaults)
        {
            var item = new ResourceAllocation();
            if (initializeDefaults)
            {
                item.Status = ResourceAllocationStatus.Available;
                item.AllocatedToInformation = new ResourceAllocationAllocatedToInfo();
            }
            return item;
        }

        /// <summary>
        /// Gets the stored library item; throws <see cref="ObjectNotFoundException"/> when none.
        /// </summary>
        public ResourceAllocation GetResourceAllocation(DBSession db, int id)
        {
            return GetResourceAllocation(db, id, false);
        }

        /// <summary>
        /// Gets the stored library item, locking it for the technician when asked. Whether the
        /// lock was had is told by the item's WasLocked and LockedBy.
        /// </summary>
        public ResourceAllocation GetResourceAllocation(DBSession db, int id, bool lockItem)
        {
            var item = db.Get<ResourceAllocation>(id);
            if (item == null)
            {
                throw new ObjectNotFoundException(EntityName, id);
            }
            if (item.AllocatedToInformation == null)
            {
                item.AllocatedToInformation = new ResourceAllocationAllocatedToInfo();
            }
            if (lockItem)
            {
                db.Lock(item);
            }
            return item;
        }

        /// <summary>
        /// Locks the item for the technician; false when another technician holds it.
        /// </summary>
        public bool LockResourceAllocation(DBSession db, ResourceAllocation item)
        {
            return db.Lock(item);
        }

        /// <summary>
        /// Releases the technician's lock on the item; false when another technician holds it.
        /// </summary>
        public bool UnlockResourceAllocation(DBSession db, ResourceAllocation item)
        {
            return db.Unlock(item);
        }

        /// <summary>
        /// Stores the item. A new item needs the Add right, a stored one the Modify right and
        /// the technician's lock. A check-out or check-in made since the last save takes the
        /// item's current user and dates into its history entry.
        /// </summary>
        public void PersistResourceAllocation(DBSession db, ResourceAllocation item)
        {
            bool isNew = item.Id <= 0;
            if (!IsAuthorized(isNew ? LibrarySecurableOperations.Add : LibrarySecurableOperations.Modify))
            {
                throw new AuthorizationException();
            }
            if (!isNew && !item.WasLocked)
            {
                throw new LibraryException(DataAccessErrorCode.EntityLockError, EntityName, item.Id, item.LockedBy);
            }

            var pending = item.PendingHistoryEntry;
            if (pending != null && pending.CheckInDate == null)
            {
                pending.UserFullName = item.User == null ? null : item.User.FullName;
                pending.CheckOutDate = item.CheckOutDate;
                pending.DueDate = item.DueDate;
            }
            db.Save(item);
        }

        /// <summary>
        /// Deletes the items the technician may delete; tells for each id whether it was deleted
        /// or why not. An item that is checked out is not deleted.
        /// </summary>
        public Dictionary<int, DeleteLibraryItemFailureReason> DeleteLibraryItems(DBSession db, IdCollection ids)
        {
            var outcome = new Dictionary<int, DeleteLibraryItemFailureReason>();
            bool mayDelete = IsAuthorized(LibrarySecurableOperations.Delete);
            foreach (var id in ids ?? new IdCollection())
            {
                var item = db.Get<ResourceAllocation>(id);
                if (item == null)
                {
                    outcome[id] = DeleteLibraryItemFailureReason.NotFound;
                }
                else if (!mayDelete || !GetResourceAllocationPermission(db, id).CanBeModified)
                {
                    outcome[id] = DeleteLibraryItemFailureReason.NoModifyPermission;
                }
                else if (!db.Lock(item))
                {
                    outcome[id] = DeleteLibraryItemFailureReason.ObjectAlreadyLocked;
                }
                else if (item.Status == ResourceAllocationStatus.CheckedOut)
                {
                    db.Unlock(item);
                    outcome[id] = DeleteLibraryItemFailureReason.InvalidStatus;
                }
                else
                {
                    db.Delete<ResourceAllocation>(id);
                    db.Unlock(item);
                    outcome[id] = DeleteLibraryItemFailureReason.None;
                }
            }
            return outcome;
        }

        #endregion

        #region Check-out and check-in

        /// <summary>
        /// Lends the item to its user: it must be available. The check-out date is today unless
        /// one was set; a history entry is opened for the check-out.
        /// </summary>
        public void CheckOut(ResourceAllocation item)
        {
            if (item.Status != ResourceAllocationStatus.Available)
            {
                throw new LibraryException(LibraryErrorCode.ItemNotAvailable, item.Id);
            }
            item.Status = ResourceAllocationStatus.CheckedOut;
            item.CheckOutDate = item.CheckOutDate ?? DateTime.Now;
            var entry = new ResourceAllocationHistoryEntry
            {
                UserFullName = item.User == null ? null : item.User.FullName,
                CheckOutDate = item.CheckOutDate,
                DueDate = item.DueDate,
                CheckedOutBy = Credentials.FullName,
            };
            item.History.Add(entry);
            item.SetPendingHistoryEntry(entry);
        }

        /// <summary>
        /// Takes the item back: it must not be available already. Its check-out is closed in the
        /// history, and its user, dates and allocated-to details are cleared.
        /// </summary>
        public void CheckIn(ResourceAllocation item)
        {
            if (item.Status == ResourceAllocationStatus.Available)
            {
                throw new LibraryException(LibraryErrorCode.ItemNotCheckedOut, item.Id);
            }
            var entry = item.GetOpenHistoryEntry();
            if (entry == null)
            {
                entry = new ResourceAllocationHistoryEntry
                {
                    UserFullName = item.User == null ? null : item.User.FullName,
                    CheckOutDate = item.CheckOutDate,
                    DueDate = item.DueDate,
                };
                item.History.Add(entry);
            }
            entry.CheckInDate = DateTime.Now;
            entry.CheckedInBy = Credentials.FullName;
            item.SetPendingHistoryEntry(entry);

            item.Status = ResourceAllocationStatus.Available;
            item.CheckOutDate = null;
            item.DueDate = null;
            item.User = null;
        }

        #endregion

        #region Department and department number

        /// <summary>
        /// Sets the item's department to the listed one of that name (none for an empty name).
        /// When the item's department number belongs to another department, the first number of
        /// the new department takes its place, or none when it has no number.
        /// </summary>
        public void HandleResourceAllocationDepartmentChanged(DBSession db, ResourceAllocation item, DepartmentInfo department, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            var info = item.AllocatedToInformation;
            if (department == null || string.IsNullOrEmpty(department.Name))
            {
                info.Department = null;
                return;
            }
            info.Department = departments.FirstOrDefault(d => SameText(d.Name, department.Name)) ?? department;
            var number = info.DepartmentNumber == null ? null
                : departmentNumbers.FirstOrDefault(n => SameText(n.Number, info.DepartmentNumber.Number));
            if (number == null || !SameText(number.DepartmentName, info.Department.Name))
            {
                info.DepartmentNumber = departmentNumbers.FirstOrDefault(n => SameText(n.DepartmentName, info.Department.Name));
            }
        }

        /// <summary>
        /// Sets the item's department number to the listed one of that number (none for an
        /// empty number); the department the number belongs to becomes the item's department.
        /// </summary>
        public void HandleResourceAllocationDepartmentNumberChanged(DBSession db, ResourceAllocation item, DepartmentNumberInfo departmentNumber, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            var info = item.AllocatedToInformation;
            if (departmentNumber == null || string.IsNullOrEmpty(departmentNumber.Number))
            {
                info.DepartmentNumber = null;
                return;
            }
            info.DepartmentNumber = departmentNumbers.FirstOrDefault(n => SameText(n.Number, departmentNumber.Number)) ?? departmentNumber;
            if (!string.IsNullOrEmpty(info.DepartmentNumber.DepartmentName))
            {
                info.Department = departments.FirstOrDefault(d => SameText(d.Name, info.DepartmentNumber.DepartmentName)) ?? info.Department;
            }
        }

        private static bool SameText(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Gets what the technician may do with the stored item: change it when granted the
        /// Modify right.
        /// </summary>
        public ResourceAllocationPermission GetResourceAllocationPermission(DBSession db, int id)
        {
            return new ResourceAllocationPermission(id, IsAuthorized(LibrarySecurableOperations.Modify));
        }

        /// <summary>
        /// Gets the permissions of the stored items among the ids; ids of no stored item get none.
        /// </summary>
        public List<ResourceAllocationPermission> GetResourceAllocationPermissions(DBSession db, IdCollection ids)
        {
            bool mayModify = IsAuthorized(LibrarySecurableOperations.Modify);
            var wanted = new HashSet<int>(ids ?? new IdCollection());
            return db.Query<ResourceAllocation>()
                .Where(r => wanted.Contains(r.Id))
                .Select(r => new ResourceAllocationPermission(r.Id, mayModify))
                .ToList();
        }

        #endregion

        private bool IsAuthorized(SecurableOperation operation)
        {
            return UserSecurity.IsAuthorized(Credentials, operation, SecurableOperationPermission.Execute);
        }

        public void Dispose()
        {
        }
    }
}
