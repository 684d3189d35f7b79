using System.Web;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Models.Inventory
{
    /// <summary>
    ///     Model used to represent a connected asset for asset grid
    /// </summary>
    public class ConnectedAsset : ConnectedObject<Asset>
    {
        /// <summary>
        /// Pairs the asset with the session it came from, for use in the asset grid.
        /// </summary>
        public ConnectedAsset(DBSession dbSession, Asset asset)
            : base(dbSession, asset) {}
    }
}
