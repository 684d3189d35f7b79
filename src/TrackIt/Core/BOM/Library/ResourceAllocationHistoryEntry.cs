using System;

namespace TrackIt.Core.BOM.Library
{
    /// <summary>
    /// One check-out of a library item: to whom, by which technician, when it went out, when it
    /// was due and when it came back (null while it is still out).
    /// </summary>
    [Serializable]
    public class ResourceAllocationHistoryEntry
    {
        public string UserFullName { get; set; }

        public DateTime? CheckOutDate { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? CheckInDate { get; set; }

        public string CheckedOutBy { get; set; }

        public string CheckedInBy { get; set; }
    }
}
