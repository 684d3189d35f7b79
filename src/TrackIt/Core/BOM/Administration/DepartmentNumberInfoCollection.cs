/*
 * A serializable list of department number references, marked as a collection of the object model
 * for storage.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A list of DepartmentNumberInfo references.
    /// </summary>
    [Serializable]
    public class DepartmentNumberInfoCollection : List<DepartmentNumberInfo>, IBOMCollection
    {
        public DepartmentNumberInfoCollection()
        {
        }

        /// <summary>
        /// Copies the given items into the new list; null throws as List does.
        /// </summary>
        public DepartmentNumberInfoCollection(IEnumerable<DepartmentNumberInfo> items)
            : base(items)
        {
        }
    }
}
