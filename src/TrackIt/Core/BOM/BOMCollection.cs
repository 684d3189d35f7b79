using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// A list of objects of the object model, stored inline with the object that owns it.
    /// </summary>
    [Serializable]
    public class BOMCollection<T> : List<T>, IBOMCollection
    {
        public BOMCollection()
        {
        }

        public BOMCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
