/*
 * Gives each action under this filter its own database session, opened with the controller's
 * client credentials and kept open until the result, views included, has executed.
 */
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.Framework.Mvc.Attribute
{
    /// <summary>
    /// Opens the controller's DatabaseSession for the action and closes it after the result.
    /// </summary>
    public sealed class RequiresDBSessionAttribute : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Works only on controllers deriving from TrackItController; any other controller
            // makes this cast throw.
            var controller = (TrackItController)filterContext.Controller;
            controller.DatabaseSession = DBSession.OpenNew(controller.ClientCredentials);
        }

        public override void OnResultExecuted(ResultExecutedContext filterContext)
        {
            var controller = (TrackItController)filterContext.Controller;
            // Skips closing when no session was set or it is already closed.
            if (controller.DatabaseSession != null && controller.DatabaseSession.IsOpen)
            {
                controller.DatabaseSession.Close();
            }
        }
    }
}
