using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The short form of an asset type that an asset keeps: its id, names and system type.
    /// </summary>
    [Serializable]
    public class AssetTypeInfo
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string LocalizedName { get; set; }

        /// <summary>
        /// Gets or sets the id of the built-in type at the root of this type's branch.
        /// </summary>
        public int SystemAssetTypeId { get; set; }
    }
}
