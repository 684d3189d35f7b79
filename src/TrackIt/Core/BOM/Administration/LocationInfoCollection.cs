/*
 * A serializable list of location references, marked as a collection of the object model.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A list of LocationInfo references.
    /// </summary>
    [Serializable]
    public class LocationInfoCollection : List<LocationInfo>, IBOMCollection
    {
        public LocationInfoCollection()
        {
        }

        /// <summary>
        /// Copies the given items into the new list; null throws as List does.
        /// </summary>
        public LocationInfoCollection(IEnumerable<LocationInfo> items)
            : base(items)
        {
        }
    }
}
