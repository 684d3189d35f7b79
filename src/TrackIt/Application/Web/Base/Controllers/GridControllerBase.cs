using System.Web.Mvc;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Base of the controllers that keep the layouts of the client's list windows.
    /// </summary>
    public abstract class GridControllerBase : TrackItController
    {
        private GridControllerBaseService _service;

        /// <summary>
        /// Gets the service that finds the technician's grid views.
        /// </summary>
        protected new GridControllerBaseService Service
        {
            get { return _service ?? (_service = new GridControllerBaseService(this)); }
        }

        /// <summary>
        /// Saves the layout the client sends for a grid view.
        /// </summary>
        public abstract JsonResult SetState();

        /// <summary>
        /// Drops the technician's changes to a grid view.
        /// </summary>
        public abstract JsonResult ClearState();

        /// <summary>
        /// Gets the name of the view the technician last chose for a list window.
        /// </summary>
        protected abstract string GetActiveGridViewName(string gridKey);
    }
}
