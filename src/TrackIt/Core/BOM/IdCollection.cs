using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// A list of record ids, as the client sends them.
    /// </summary>
    [Serializable]
    public class IdCollection : List<int>
    {
        public IdCollection()
        {
        }

        public IdCollection(IEnumerable<int> ids)
            : base(ids)
        {
        }
    }
}
