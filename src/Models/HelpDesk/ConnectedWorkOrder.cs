using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DataAccess;
using TrackIt.Application.Web.TrackItWeb.Models.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models.HelpDesk
{
    /// <summary>
    /// A connected work order manages the required connected dbsession for the lifetime of the object.
    /// </summary>
    public class ConnectedWorkOrder : ConnectedObject<WorkOrder>
    {
        /// <summary>
        /// The work order is used through the given session. How long the session lasts is managed
        /// by the ConnectedObject base.
        /// </summary>
        public ConnectedWorkOrder(DBSession dbSession, WorkOrder workOrder)
            : base(dbSession, workOrder)
        {
        }
    }
}
