using System;
using System.Linq;
using TrackIt.Application.Web.Base.Models.Grid;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Finds the grid views of the signed-in technician.
    /// </summary>
    public class GridControllerBaseService : TrackItControllerService
    {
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
    }
}
