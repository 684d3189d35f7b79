/*
 * Gives a controller's helper services the controller's client credentials and database session,
 * reading both from the controller on each access rather than keeping copies.
 */
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Framework.Mvc
{
    /// <summary>
    /// Base of the services that hold a controller's work beside its actions.
    /// </summary>
    public class TrackItControllerService
    {
        public TrackItControllerService(TrackItController controller)
        {
            Controller = controller;
        }

        protected TrackItController Controller { get; private set; }

        protected SecurityCredentials ClientCredentials
        {
            get { return Controller.ClientCredentials; }
        }

        /// <summary>
        /// Any database work a service does runs in its controller's session.
        /// </summary>
        protected DBSession DatabaseSession
        {
            get { return Controller.DatabaseSession; }
        }
    }
}
