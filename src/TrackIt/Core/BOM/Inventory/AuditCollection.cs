/*
 * Holds an asset's audits as a typed list; every new asset starts with an empty one.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The audits of an asset.
    /// </summary>
    [Serializable]
    public class AuditCollection : BOMCollection<Audit>
    {
        public AuditCollection()
        {
        }

        public AuditCollection(IEnumerable<Audit> audits)
            : base(audits)
        {
        }
    }
}
