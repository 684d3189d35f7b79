using System.Linq;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Cache.Inventory
{
    /// <summary>
    /// Reads the inventory lists the entity cache keeps: the asset type trees, their short
    /// forms, and the product types.
    /// </summary>
    public static class AssetTypeCache
    {
        /// <summary>
        /// Gets the system asset types, each with its tree of child types.
        /// </summary>
        public static AssetTypeCollection LoadAssetTypes(DBSession session)
        {
            return Business.Inventory.Inventory.BuildAssetTypeTree(session.Query<AssetType>());
        }

        public static AssetTypeInfoCollection LoadAssetTypeInfos(DBSession session)
        {
            return new AssetTypeInfoCollection(session.Query<AssetType>().Select(t => t.ToAssetTypeInfo()));
        }

        public static ProductTypeInfoCollection LoadProductTypes(DBSession session)
        {
            return new ProductTypeInfoCollection(session.Query<ProductTypeInfo>());
        }
    }
}
