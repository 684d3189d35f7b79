/*
 * Moves a library item, a ResourceAllocation, between the business object and a form model.
 * Construction builds a localized status-name table, then SetValues copies the item's fields,
 * reduces the allocated-to info and the user to names, and works out IsReadOnly from the lock
 * state and two permission checks, one of which reads fresh permissions through its own database
 * session. UpdateLibraryItem goes the other way, turning empty names into null links and looking
 * the user up by full name. Status, StatusText, the lock fields and IsReadOnly are never written
 * back to the item.
 */
using System;
using System.Collections.Generic;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Business.Administration;
using TrackIt.Business.Library;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Library;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models.Library
{
    /// <summary>
    /// The complete set of library item details.
    /// </summary>
    public class LibraryItemDTO : BaseDTO
    {
        #region Variables

        /// <summary>
        /// Maps each of five statuses to display text; the parameterless constructor fills it, and
        /// the other constructor chains to that one, so SetValues always has a table to index.
        /// </summary>
        private readonly Dictionary<ResourceAllocationStatus, string> _libraryItemStatuses;

        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryItemDTO"/> class.
        /// </summary>
        public LibraryItemDTO()
        {
            ILocalizer localizer = Localization.GetDefaultLocalizer();
            _libraryItemStatuses = new Dictionary<ResourceAllocationStatus, string>
                {
                    { ResourceAllocationStatus.Available, localizer[3348] },
                    { ResourceAllocationStatus.CheckedOut, localizer[3349] },
                    { ResourceAllocationStatus.UnderRepair, localizer[3350] },
                    { ResourceAllocationStatus.ReturnedWithProblems, localizer[8883] },
                    { ResourceAllocationStatus.Retired, localizer[8884] }
                };
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LibraryItemDTO"/> class.
        /// </summary>
        /// <param name="dbSession">The database session.</param>
        /// <param name="libraryItem">The library item.</param>
        public LibraryItemDTO(DBSession dbSession, ResourceAllocation libraryItem)
            :this()
        {
            // SetValues must run before the next line, because InstanceId depends on the Id it
            // sets.
            this.SetValues(dbSession, libraryItem);

            // A saved item (Id not 0) reuses its Id; a new item with Id 0 takes
            // TemporaryIdGenerator.NextId instead, so the view still has a number to key it by.
            this.InstanceId = this.Id != 0 ? this.Id : TemporaryIdGenerator.NextId;
            this.Guid = System.Guid.NewGuid();
        }

        #endregion


        #region Public Properties

        public int Id { get; set; }

        public int InstanceId { get; set; }

        public System.Guid Guid { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string AssetNumber { get; set; }

        public int Status { get; set; }

        public string StatusText { get; set; }

        public DateTime? CheckOutDate { get; set; }

        public DateTime? DueDate { get; set; }

        public string UserFullName { get; set; }

        public string PhoneNumber { get; set; }

        public string Location { get; set; }

        public string Department { get; set; }

        public string DepartmentNumber { get; set; }

        public string Comments { get; set; }

        public string LockedBy { get; set; }

        public bool WasAlreadyLockedBySelf { get; set; }

        public bool WasLocked { get; set; }

        public bool IsReadOnly { get; set; }

        #endregion


        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="dbSession">The database session.</param>
        /// <param name="libraryItem">The library item.</param>
        public void SetValues(DBSession dbSession, ResourceAllocation libraryItem)
        {
            this.Id = libraryItem.Id;
            this.Name = libraryItem.Name;
            this.SerialNumber = libraryItem.SerialNumber;
            this.AssetNumber = libraryItem.AssetTag;
            this.Status = (int)libraryItem.Status;
            // Indexing throws KeyNotFoundException for any status outside the five keys built in
            // the constructor.
            this.StatusText = _libraryItemStatuses[libraryItem.Status];
            this.CheckOutDate = libraryItem.CheckOutDate;
            this.DueDate = libraryItem.DueDate;
            this.UserFullName = libraryItem.User == null ? null : libraryItem.User.FullName;
            this.Comments = libraryItem.Comments;

            // Location, Department and DepartmentNumber may be null and then give null names,
            // while Phone is read directly.
            ResourceAllocationAllocatedToInfo allocatedToInformation = libraryItem.AllocatedToInformation;
            this.PhoneNumber = allocatedToInformation.Phone.Number;
            this.Location = allocatedToInformation.Location == null ? null : allocatedToInformation.Location.Name;
            this.Department = allocatedToInformation.Department == null ? null : allocatedToInformation.Department.Name;
            this.DepartmentNumber = allocatedToInformation.DepartmentNumber == null ?
                null : allocatedToInformation.DepartmentNumber.Number;

            this.LockedBy = libraryItem.LockedBy;
            this.WasAlreadyLockedBySelf = libraryItem.WasAlreadyLockedBySelf;
            this.WasLocked = libraryItem.WasLocked;

            // The item is editable when it is new (Id 0), or when it carries a lock (WasLocked or
            // WasAlreadyLockedBySelf), the Modify operation is authorized and fresh permissions
            // allow changes. Because || and && short-circuit, Id 0 skips both permission checks,
            // and an unlocked item with Id 12 comes out read-only without opening any session.
            this.IsReadOnly =
                !((libraryItem.Id == 0)
                    || ((libraryItem.WasLocked || libraryItem.WasAlreadyLockedBySelf)
                        && IsAuthorizedForExecution(dbSession.Credentials, LibrarySecurableOperations.Modify)
                        && this.CanModifyLibraryItem(libraryItem, dbSession.Credentials)));
        }
        
        /// <summary>
        /// Determines whether the specified library item can be modified.
        /// </summary>
        /// <param name="libraryItem">The library item.</param>
        /// <param name="credentials">The credentials.</param>
        /// <returns>
        /// <c>true</c> if the specified library item can be modified; otherwise, <c>false</c>.
        /// </returns>
        private bool CanModifyLibraryItem(ResourceAllocation libraryItem, SecurityCredentials credentials)
        {
            // Make sure to refresh the ResourceAllocation permissions by retrieving the latest 
            // permission state from the database.

            bool canModifyLibraryItem = true;

            // Only saved items have stored permissions; for an Id of 0 or below the method returns
            // true without touching the database.
            if (libraryItem.Id > 0)
            {
                // A separate session is opened from the credentials, so the permission state comes
                // from the database rather than from the caller's session.
                DBSession dbSession = DBSession.OpenNew(credentials);
                try
                {
                    // Connect's result replaces dbSession, and the finally block closes whichever
                    // session the variable then holds, including when Connect, the factory or the
                    // permission lookup throws.
                    using (dbSession = dbSession.Connect())
                    {
                        using (var library = LibraryFactory.GetInstance(credentials))
                        {
                            var libraryItemPermission = library.GetResourceAllocationPermission(dbSession, libraryItem.Id);
                            canModifyLibraryItem = libraryItemPermission.CanBeModified;
                        }
                    }
                }
                finally
                {
                    dbSession.Close();
                }
            }

            return canModifyLibraryItem;
        }

        /// <summary>
        /// Transfers form data to Library Item object.
        /// </summary>
        /// <param name="dbSession">DB session.</param>
        /// <param name="libraryItem">LibraryItem object.</param>
        internal void UpdateLibraryItem(DBSession dbSession, ResourceAllocation libraryItem)
        {
            libraryItem.Name = this.Name.EmptyStringToNull();
            libraryItem.SerialNumber = this.SerialNumber.EmptyStringToNull();
            libraryItem.AssetTag = this.AssetNumber.EmptyStringToNull();
            libraryItem.DueDate = this.DueDate;

            libraryItem.AllocatedToInformation.Phone.Number = this.PhoneNumber.EmptyStringToNull();
            // Location, department and department number are rebuilt from names; an empty name
            // clears the link, as the other fields map empty to null.
            libraryItem.AllocatedToInformation.Location = !string.IsNullOrEmpty(this.Location) ? new LocationInfo(this.Location) : null;
            libraryItem.AllocatedToInformation.Department = !string.IsNullOrEmpty(this.Department) ? new DepartmentInfo(this.Department) : null;
            libraryItem.AllocatedToInformation.DepartmentNumber = !string.IsNullOrEmpty(this.DepartmentNumber) ? new DepartmentNumberInfo(this.DepartmentNumber) : null;

            libraryItem.Comments = this.Comments.EmptyStringToNull().NormalizeLineBreaks();

            // An empty UserFullName clears the user without calling Administration. A name with no
            // matching user raises ObjectNotFoundException, which also clears the user instead of
            // failing the whole update.
            try
            {
                using (Administration administration = AdministrationFactory.GetInstance(dbSession.Credentials))
                {
                    libraryItem.User =
                        !string.IsNullOrEmpty(this.UserFullName) ? administration.GetUserByFullName(dbSession, this.UserFullName) : null;
                }
            }
            catch (ObjectNotFoundException)
            {
                libraryItem.User = null;
            }

            libraryItem.CheckOutDate = this.CheckOutDate;
        }
    }
}
