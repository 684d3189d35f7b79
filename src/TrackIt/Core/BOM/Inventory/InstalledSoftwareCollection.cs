/*
 * Holds installed programs as a typed list. With no parameterless constructor, every instance is
 * built from a sequence of programs.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of installed programs.
    /// </summary>
    [Serializable]
    public class InstalledSoftwareCollection : BOMCollection<InstalledSoftware>
    {
        public InstalledSoftwareCollection(IEnumerable<InstalledSoftware> programs)
            : base(programs)
        {
        }
    }
}
