using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// What may be done to one asset, whatever the technician's own rights.
    /// </summary>
    [Serializable]
    public class AssetPermission : IBOMObject
    {
        /// <summary>Gets or sets the id of the asset.</summary>
        public int Id { get; set; }

        public bool CanBeDeleted { get; set; }

        public bool CanBeModified { get; set; }
    }
}
