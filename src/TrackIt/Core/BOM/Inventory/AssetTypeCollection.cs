using System;
using System.Collections.Generic;
using System.Linq;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A list of asset types; a type is found anywhere in the trees it holds.
    /// </summary>
    [Serializable]
    public class AssetTypeCollection : BOMCollection<AssetType>
    {
        public AssetTypeCollection()
        {
        }

        public AssetTypeCollection(IEnumerable<AssetType> types)
            : base(types)
        {
        }

        /// <summary>
        /// Gets the type with the id, looking through the child types too, or null.
        /// </summary>
        public AssetType FindAssetTypeById(int id)
        {
            foreach (var type in this)
            {
                if (type.Id == id)
                {
                    return type;
                }
                var found = type.AssetTypes.FindAssetTypeById(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
