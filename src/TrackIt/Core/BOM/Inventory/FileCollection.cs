using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of installed files.
    /// </summary>
    [Serializable]
    public class FileCollection : BOMCollection<File>
    {
        public FileCollection(IEnumerable<File> files)
            : base(files)
        {
        }
    }
}
