using TrackIt.Application.Web.Base.Mvc;

namespace TrackIt.Application.Web.TrackItWeb
{
    /// <summary>
    /// The MVC application of the web site.
    /// </summary>
    public class TrackItWebMvcApplication : TrackItMvcApplication
    {
        /// <summary>
        /// Gets the application name.
        /// </summary>
        protected override string ApplicationName { get { return "TrackItWeb"; } }
    }
}
