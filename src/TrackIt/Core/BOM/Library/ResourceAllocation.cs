using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.Library
{
    /// <summary>
    /// A library item: something technicians lend out, with its check-out history.
    /// </summary>
    [Serializable]
    public class ResourceAllocation : LockableBOMObject
    {
        #region Variables

        [JsonProperty("User")]
        private User _user;

        /// <summary>
        /// The history entry of a check-out or check-in made since the item was last saved.
        /// </summary>
        [NonSerialized]
        private ResourceAllocationHistoryEntry _pendingEntry;

        #endregion

        #region Constructors

        public ResourceAllocation()
        {
            AllocatedToInformation = new ResourceAllocationAllocatedToInfo();
            History = new List<ResourceAllocationHistoryEntry>();
        }

        #endregion

        #region Properties

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string AssetTag { get; set; }

        public ResourceAllocationStatus Status { get; set; }

        public DateTime? CheckOutDate { get; set; }

        public DateTime? DueDate { get; set; }

        public string Comments { get; set; }

        /// <summary>
        /// Gets or sets the user the item is lent to. Choosing another user fills the
        /// allocated-to details from that user; clearing it clears them.
        /// </summary>
        [JsonIgnore]
        public User User
        {
            get { return _user; }
            set
            {
                bool sameUser = value == null ? _user == null : _user != null && _user.Id == value.Id;
                _user = value;
                if (sameUser)
                {
                    return;
                }
                var info = new ResourceAllocationAllocatedToInfo();
                if (value != null)
                {
                    info.Phone.Number = value.Phone == null ? null : value.Phone.Number;
                    info.Location = value.Location;
                    info.Department = value.Department;
                    info.DepartmentNumber = value.DepartmentNumber;
                }
                AllocatedToInformation = info;
            }
        }

        public ResourceAllocationAllocatedToInfo AllocatedToInformation { get; set; }

        /// <summary>
        /// Gets the check-outs of the item, oldest first.
        /// </summary>
        public List<ResourceAllocationHistoryEntry> History { get; private set; }

        /// <summary>
        /// Gets the history entry of a check-out or check-in not yet saved, or null.
        /// </summary>
        [JsonIgnore]
        public ResourceAllocationHistoryEntry PendingHistoryEntry
        {
            get { return _pendingEntry; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the entry of the check-out still open, or null.
        /// </summary>
        public ResourceAllocationHistoryEntry GetOpenHistoryEntry()
        {
            return History.LastOrDefault(h => h.CheckInDate == null);
        }

        /// <summary>
        /// Marks the entry as changed by a check-out or check-in not yet saved.
        /// </summary>
        public void SetPendingHistoryEntry(ResourceAllocationHistoryEntry entry)
        {
            _pendingEntry = entry;
        }

        /// <summary>
        /// Ends the pending state once the item is saved: later edits of the item's dates or
        /// user no longer change the history entry of its last check-out or check-in.
        /// </summary>
        public void ReleasePendingStatus()
        {
            _pendingEntry = null;
        }

        #endregion
    }
}
