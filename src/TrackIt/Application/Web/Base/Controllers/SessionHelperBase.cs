using System.Web;
using TrackIt.Core.BOM.Administration;
using Session = TrackIt.Core.ClientSession.ClientSession;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Typed access to the values every controller keeps in the ASP.NET session.
    /// </summary>
    public class SessionHelperBase
    {
        private const string ClientSessionSessionKey = "__ClientSession__";
        private const string TechnicianInfoSessionKey = "__TechnicianInfo__";

        private readonly TrackItController _controller;

        public SessionHelperBase(TrackItController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Gets the ASP.NET session of the request.
        /// </summary>
        protected HttpSessionStateBase Session
        {
            get { return _controller.HttpContext.Session; }
        }

        /// <summary>
        /// Gets or sets the client session the technician signed in with.
        /// </summary>
        public Session ClientSession
        {
            get { return (Session)Session[ClientSessionSessionKey]; }
            set { Session[ClientSessionSessionKey] = value; }
        }

        /// <summary>
        /// Gets or sets the signed-in technician.
        /// </summary>
        public TechnicianInfo TechnicianInfo
        {
            get { return (TechnicianInfo)Session[TechnicianInfoSessionKey]; }
            set { Session[TechnicianInfoSessionKey] = value; }
        }
    }
}
