using System;
using System.Linq;
using TrackIt.Application.Web.Base.Models.Grid;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Model;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Finds the grid views of the signed-in technician.
    /// </summary>
    public class GridControllerBaseService : TrackItControllerService
    {
        /// <summary>
        /// The grid key of the asset list.
        /// </summary>
        public const string InventoryGridKey = "WebGrid.Inventory";

        public GridControllerBaseService(TrackItController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Gets the view of the name as the technician sees it: the technician's local view of
        /// that name when there is one, else the default view; null when there is neither.
        /// </summary>
        public GridView FindGridView(DBSession session, string gridViewName)
        {
            var technicianId = ClientCredentials == null ? 0 : ClientCredentials.TechnicianId;
            var views = session.Query<GridView>().Where(v => string.Equals(v.Name, gridViewName, StringComparison.OrdinalIgnoreCase)).ToList();
            return views.FirstOrDefault(v => v.Type == WebGridViewType.Local.ToString() && v.TechnicianId == technicianId)
                ?? views.FirstOrDefault(v => v.Type == WebGridViewType.Default.ToString());
        }

        /// <summary>
        /// Gets the ids of every record the grid of the view lists.
        /// </summary>
        public IdCollection GetAllRecordIds(GridView gridView, GridParams gridParams)
        {
            using (DatabaseSession.Connect())
            {
                switch (gridView.GridKey)
                {
                    case InventoryGridKey:
                        return new IdCollection(DatabaseSession.Query<Asset>().Select(a => a.Id));
                    default:
                        throw new NotSupportedException(string.Format("The grid {0} cannot list its record ids.", gridView.GridKey));
                }
            }
        }
    }
}
