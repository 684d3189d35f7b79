using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of asset type infos.
    /// </summary>
    [Serializable]
    public class AssetTypeInfoCollection : BOMCollection<AssetTypeInfo>
    {
        public AssetTypeInfoCollection()
        {
        }

        public AssetTypeInfoCollection(IEnumerable<AssetTypeInfo> types)
            : base(types)
        {
        }

        /// <summary>
        /// Gets the type with the id, or null.
        /// </summary>
        public AssetTypeInfo FindAssetTypeInfoById(int id)
        {
            return this.FirstOrDefault(t => t.Id == id);
        }
    }
}
