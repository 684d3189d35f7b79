using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A kind of asset. Types form a tree; the types at the roots are the built-in system
    /// types, and every type belongs to the system type at the root of its branch.
    /// </summary>
    [Serializable]
    public class AssetType : IBOMObject
    {
        public AssetType()
        {
            AssetTypes = new AssetTypeCollection();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string LocalizedName { get; set; }

        /// <summary>
        /// Gets or sets the id of the parent type, or 0 for a system type.
        /// </summary>
        public int ParentId { get; set; }

        public int SystemAssetTypeId { get; set; }

        /// <summary>
        /// Gets or sets the icon of the type, or null for the default one.
        /// </summary>
        public AssetTypeImage Image { get; set; }

        /// <summary>
        /// Gets the child types; filled when the tree is built.
        /// </summary>
        [JsonIgnore]
        public AssetTypeCollection AssetTypes { get; set; }

        /// <summary>
        /// Gets the system type at the root of this type's branch; set when the tree is built.
        /// </summary>
        [JsonIgnore]
        public AssetType SystemAssetType { get; set; }

        public AssetTypeInfo ToAssetTypeInfo()
        {
            return new AssetTypeInfo { Id = Id, Name = Name, LocalizedName = LocalizedName, SystemAssetTypeId = SystemAssetTypeId };
        }
    }
}
