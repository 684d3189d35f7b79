/*
 * A serializable list of department references, marked as a collection of the object model.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A list of DepartmentInfo references.
    /// </summary>
    [Serializable]
    public class DepartmentInfoCollection : List<DepartmentInfo>, IBOMCollection
    {
        public DepartmentInfoCollection()
        {
        }

        /// <summary>
        /// Copies the given items into the new list; null throws as List does.
        /// </summary>
        public DepartmentInfoCollection(IEnumerable<DepartmentInfo> items)
            : base(items)
        {
        }
    }
}
