using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace TrackIt.Application.Web.Base.Mvc
{
    /// <summary>
    /// Base of the program's MVC applications: registers the routes and hands the application's
    /// name to the controllers.
    /// </summary>
    public abstract class TrackItMvcApplication : HttpApplication
    {
        /// <summary>
        /// Key of the application state entry that holds the application name.
        /// </summary>
        public const string ApplicationNameKey = "TrackIt.ApplicationName";

        /// <summary>
        /// Gets the application name that client sessions are opened for.
        /// </summary>
        protected abstract string ApplicationName { get; }

        protected virtual void Application_Start()
        {
            Application[ApplicationNameKey] = ApplicationName;
            RegisterRoutes(RouteTable.Routes);
        }

        protected virtual void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            routes.MapRoute(
                "Default",
                "{controller}/{action}/{id}",
                new { controller = "Account", action = "LogIn", id = UrlParameter.Optional });
        }
    }
}
