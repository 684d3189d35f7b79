using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The recorded field changes of a record, oldest first.
    /// </summary>
    [Serializable]
    public class AutoLogEntryCollection : BOMCollection<AutoLogEntry>
    {
        public AutoLogEntryCollection()
        {
        }

        public AutoLogEntryCollection(IEnumerable<AutoLogEntry> entries)
            : base(entries)
        {
        }
    }
}
