using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A list of work order notes.
    /// </summary>
    [Serializable]
    public class WorkOrderNoteCollection : BOMCollection<WorkOrderNote>
    {
        public WorkOrderNoteCollection()
        {
        }

        public WorkOrderNoteCollection(IEnumerable<WorkOrderNote> notes)
            : base(notes)
        {
        }

        /// <summary>
        /// Sorts the list by the named note property, in the given direction.
        /// </summary>
        public void ApplySort(string propertyName, ListSortDirection direction)
        {
            PropertyInfo property = typeof(WorkOrderNote).GetProperty(propertyName);
            var sorted = direction == ListSortDirection.Ascending
                ? this.OrderBy(n => property.GetValue(n, null)).ToList()
                : this.OrderByDescending(n => property.GetValue(n, null)).ToList();
            Clear();
            AddRange(sorted);
        }
    }
}
