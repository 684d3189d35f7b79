using System;
using System.Web;
using System.Web.Mvc;

namespace TrackIt.Application.Web.TrackItWeb
{
    /// <summary>
    /// Default page that hands the request over to the MVC handler.
    /// </summary>
    public class _Default : System.Web.UI.Page
    {

        /// <summary>
        /// Load page.
        /// </summary>
        public void Page_Load(Object sender, EventArgs e)
        {
            // The original path is captured before rewriting so it can be restored once the MVC
            // handler has run.
            string path = Request.Path;

            // Rewriting to the application root lets MVC routing see the root URL instead of this
            // page's path.
            HttpContext.Current.RewritePath(
                Request.ApplicationPath,
                /* setClientFilePath */
                false);
            IHttpHandler mvcHandler = new MvcHttpHandler();
            mvcHandler.ProcessRequest(HttpContext.Current);
            
            // Restoring the path keeps the rest of the request pipeline seeing the URL the client
            // actually asked for.
            HttpContext.Current.RewritePath(
                path,
                /* setClientFilePath */
                false);
        }

    }

} // namespace TrackIt.Application.Web.TrackItWeb
