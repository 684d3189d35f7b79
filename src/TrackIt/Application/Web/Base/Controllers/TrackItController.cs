using System;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Mvc;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Core.Localization;
using TrackIt.Core.SessionManagement;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common.Logging;
using Session = TrackIt.Core.ClientSession.ClientSession;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Base of the program's controllers: the signed-in technician's client session, its
    /// credentials and labels, the request's database session, and the JSON answers.
    /// </summary>
    public abstract class TrackItController : TrackItBaseController
    {
        private SessionHelperBase _sessionHelper;
        private TrackItControllerService _service;

        protected virtual SessionHelperBase CreateSessionHelper()
        {
            return new SessionHelperBase(this);
        }

        protected virtual TrackItControllerService CreateService()
        {
            return new TrackItControllerService(this);
        }

        protected SessionHelperBase SessionHelper
        {
            get { return _sessionHelper ?? (_sessionHelper = CreateSessionHelper()); }
        }

        protected TrackItControllerService Service
        {
            get { return _service ?? (_service = CreateService()); }
        }

        /// <summary>
        /// Gets the application name the client sessions are opened for.
        /// </summary>
        protected string ApplicationName
        {
            get { return (string)HttpContext.Application[TrackItMvcApplication.ApplicationNameKey]; }
        }

        /// <summary>
        /// Gets or sets the technician's client session; null before sign-in.
        /// </summary>
        public Session ClientSession
        {
            get { return SessionHelper.ClientSession; }
            set { SessionHelper.ClientSession = value; }
        }

        /// <summary>
        /// Gets the credentials of the client session, or null before sign-in.
        /// </summary>
        public SecurityCredentials ClientCredentials
        {
            get { return ClientSession == null ? null : ClientSession.Credentials; }
        }

        /// <summary>
        /// Gets or sets the database session of the request, opened by
        /// <see cref="Framework.Mvc.Attribute.RequiresDBSessionAttribute"/>.
        /// </summary>
        public DBSession DatabaseSession { get; set; }

        /// <summary>
        /// Gets the labels in the technician's culture.
        /// </summary>
        public Localizer Localizer
        {
            get { return new Localizer(ClientSession == null ? null : ClientSession.UserCultureName); }
        }

        protected TechnicianInfo TechnicianInfo
        {
            get { return SessionHelper.TechnicianInfo; }
        }

        /// <summary>
        /// Answers {success: true} as JSON.
        /// </summary>
        protected JsonResult JsonSuccessResult()
        {
            return JsonSuccessResult(null);
        }

        /// <summary>
        /// Answers {success: true, data: ...} as JSON.
        /// </summary>
        protected JsonResult JsonSuccessResult(object data)
        {
            return new JsonResult
            {
                Data = new { success = true, data },
                JsonRequestBehavior = JsonRequestBehavior.AllowGet,
                MaxJsonLength = int.MaxValue,
            };
        }

        /// <summary>
        /// Closes the technician's client session.
        /// </summary>
        protected void CloseClientSession()
        {
            if (ClientSession != null)
            {
                using (var sessionManagement = SessionManagementFactory.GetInstance())
                {
                    sessionManagement.CloseSession(ClientSession);
                }
                ClientSession = null;
            }
        }

        /// <summary>
        /// Rolls the transaction back; a failure of the rollback is logged, so it does not hide
        /// the error that caused it.
        /// </summary>
        protected void RollbackTransaction(DBSession session)
        {
            try
            {
                session.RollbackTransaction();
            }
            catch (Exception e)
            {
                Log.Error(e, "Failed to roll back the transaction.");
            }
        }

        /// <summary>
        /// Gets the HTML page shown in place of a report or preview that failed.
        /// </summary>
        protected string BuildErrorHtmlReport(JsonActionException exception)
        {
            Log.Error(exception);
            return string.Format("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /></head><body><p class=\"error\">{0}</p></body></html>",
                HttpUtility.HtmlEncode(exception.Message));
        }

        protected string BuildErrorHtmlReport(Exception exception, ErrorCode errorCode, params object[] args)
        {
            return BuildErrorHtmlReport(new JsonActionException(exception, errorCode, args));
        }

        public static LicenseInfo GetLicenseInfo()
        {
            using (var licensing = LicensingFactory.GetInstance(null))
            {
                return new LicenseInfo(licensing.GetLicense());
            }
        }

        /// <summary>
        /// Answers an action's <see cref="JsonActionException"/> with the JSON error the client
        /// reads.
        /// </summary>
        protected override void OnException(ExceptionContext filterContext)
        {
            var jsonActionException = filterContext.Exception as JsonActionException;
            if (jsonActionException != null)
            {
                Log.Error(jsonActionException);
                filterContext.Result = jsonActionException.ToJsonResult();
                filterContext.ExceptionHandled = true;
                return;
            }
            base.OnException(filterContext);
        }
    }
}
