namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;
    using System.Collections.Generic;

    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.TrackItWeb.Models.HelpDesk;
    using TrackIt.Application.Web.Framework.Mvc;
    using TrackIt.Core.BOM.HelpDesk;
    using TrackIt.Core.DataAccess;
    using TrackIt.Framework.ErrorHandling;

    /// <summary>
    /// Keeps each open work order in the user's session, keyed by a Guid, together with the
    /// database session it was loaded in.
    /// </summary>
    public class HelpDeskControllerService : TrackItControllerService
    {
        private SessionHelper _sessionHelper;

        /// <summary>
        /// Gets the connected WorkOrders.
        /// </summary>
        /// <value>The connected WorkOrders.</value>
        private Dictionary<Guid, ConnectedWorkOrder> ConnectedWorkOrders
        {
            get { return this._sessionHelper.ConnectedWorkOrders; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HelpDeskControllerService" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public HelpDeskControllerService(TrackItController controller) : base(controller)
        {
            this._sessionHelper = new SessionHelper(controller);
        }

        /// <summary>
        /// Gets the connected work order.
        /// </summary>
        /// <param name="workOrderGuid">The work order unique identifier.</param>
        /// <returns></returns>
        public ConnectedWorkOrder GetConnectedWorkOrder(Guid workOrderGuid)
        {
            // Throws KeyNotFoundException when the Guid was never stored or was already removed;
            // callers must only use Guids handed out by StoreConnectedWorkOrder.
            return this.ConnectedWorkOrders[workOrderGuid];
        }

        /// <summary>
        /// Gets the WorkOrder.
        /// </summary>
        /// <param name="workOrderGuid">The work order unique identifier.</param>
        /// <returns></returns>
        public WorkOrder GetWorkOrder(Guid workOrderGuid)
        {
            return this.ConnectedWorkOrders[workOrderGuid].Object;
        }

        /// <summary>
        /// Stores the connected work order.
        /// </summary>
        /// <param name="workOrderGuid">The work order unique identifier.</param>
        /// <param name="connectedWorkOrder">The connected work order.</param>
        public void StoreConnectedWorkOrder(Guid workOrderGuid, ConnectedWorkOrder connectedWorkOrder)
        {
            // Overwrites any entry already held under the same Guid without closing its database
            // session, so the earlier session is left to whoever still holds it.
            this.ConnectedWorkOrders[workOrderGuid] = connectedWorkOrder;
        }

        /// <summary>
        /// Removes the connected work order.
        /// </summary>
        /// <param name="workOrderGuid">The work order unique identifier.</param>
        public void RemoveConnectedWorkOrder(Guid workOrderGuid)
        {
            // The database session is closed before the entry is dropped, because once removed
            // nothing in this service can reach it again.
            DBSession databaseSession = this.ConnectedWorkOrders[workOrderGuid].DBSession;
            if (databaseSession.IsOpen)
            {
                databaseSession.Close();
            }
            // An unknown Guid fails on the lookup above, before anything is removed.
            this.ConnectedWorkOrders.Remove(workOrderGuid);
        }
    }
}
