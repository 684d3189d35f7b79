using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using TrackIt.Application.Web.Base.Configuration;
using TrackIt.Application.Web.Base.Mvc;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Core.Localization;
using TrackIt.Core.SessionManagement;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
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
        private AttachmentService _attachmentService;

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
        /// Rolls back the transaction of the request's database session.
        /// </summary>
        protected void RollbackTransaction()
        {
            RollbackTransaction(DatabaseSession);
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

        /// <summary>
        /// Reads the JSON values the client posts, as actions name it: Json.Decode. Being a type,
        /// it is what the name Json means in the controllers except where Json(...) is called,
        /// which still reaches the controller's JSON result methods. Lists of a type of their own,
        /// such as IdCollection, are read too.
        /// </summary>
        protected static class Json
        {
            public static T Decode<T>(string value)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(value);
            }
        }

        /// <summary>
        /// Reads the JSON values the client posts, as actions name it: a JavaScriptSerializer.
        /// Being a type of the controllers, it is what the name means in them; it reads lists
        /// of a type of their own, such as IdCollection, which the one of this platform cannot.
        /// </summary>
        protected class JavaScriptSerializer
        {
            public T Deserialize<T>(string input)
            {
                return Json.Decode<T>(input);
            }
        }

        /// <summary>
        /// Gets the label of a field by its label id.
        /// </summary>
        protected string FormatFieldLabel(int metadataId)
        {
            return Localizer.GetLabelLocalized(metadataId);
        }

        /// <summary>
        /// Gets the address of an action of this site, such as "Attachment/Open", with the
        /// parameters as its query.
        /// </summary>
        protected string BuildUrl(string path, NameValueCollection parameters)
        {
            var query = string.Join("&", parameters.AllKeys.Select(k => HttpUtility.UrlEncode(k) + "=" + HttpUtility.UrlEncode(parameters[k])));
            var url = Url.Content("~/" + path);
            return query.Length == 0 ? url : url + "?" + query;
        }

        /// <summary>
        /// Gets, of the fields named, those among the modified values, keyed by field name, for
        /// the client to refresh.
        /// </summary>
        protected Dictionary<string, object> GetJsonUpdatedFields(IDictionary<string, object> modifiedValues, params string[] fieldNames)
        {
            return modifiedValues
                .Where(v => fieldNames.Contains(v.Key))
                .ToDictionary(v => v.Key, v => v.Value);
        }

        /// <summary>
        /// Gets the values that changed since the edit began, except the fields named, keyed by
        /// field name, for the client to refresh.
        /// </summary>
        protected Dictionary<string, object> GetJsonUpdatedFields(IModifiedValuesSource editable, string[] excludedFieldNames)
        {
            return editable.GetModifiedValues()
                .Where(v => !excludedFieldNames.Contains(v.Key))
                .ToDictionary(v => v.Key, v => v.Value);
        }

        /// <summary>
        /// Gets the pending and stored attachments of the records being edited.
        /// </summary>
        protected AttachmentService AttachmentService
        {
            get { return _attachmentService ?? (_attachmentService = new AttachmentService(this)); }
        }

        /// <summary>
        /// Gets the version of the web client, the web site's assembly.
        /// </summary>
        protected Version ClientVersion
        {
            get { return GetType().Assembly.GetName().Version; }
        }

        /// <summary>
        /// Gets the version of the program's server side.
        /// </summary>
        protected Version ProductVersion
        {
            get { return typeof(TrackItController).Assembly.GetName().Version; }
        }

        /// <summary>
        /// Gets the culture of the system, whose currency the amounts are shown in.
        /// </summary>
        protected CultureInfo GetSystemCulture()
        {
            return CultureInfo.GetCultureInfo(Localizer.DefaultCultureName);
        }

        /// <summary>
        /// Gets the technician's culture, whose dates and numbers the client shows.
        /// </summary>
        protected CultureInfo GetUserCulture()
        {
            return Localizer.Culture;
        }

        /// <summary>
        /// Gets a date field's label followed by the technician's short date pattern, such as
        /// "Due date (M/d/yyyy)", HTML-encoded when asked.
        /// </summary>
        internal string FormatDateFieldLabel(int metadataId, bool encode)
        {
            var label = string.Format("{0} ({1})", Localizer.GetLabelLocalized(metadataId), GetUserCulture().DateTimeFormat.ShortDatePattern);
            return encode ? HttpUtility.HtmlEncode(label) : label;
        }

        /// <summary>
        /// Gets the address of the online help, of the mobile pages or of the main page.
        /// </summary>
        protected string GetOnlineHelpUrl(bool isMobile)
        {
            var configuration = new WebSiteConfiguration();
            return ToAbsoluteUrl(isMobile ? configuration.MobileOnlineHelpUrl : configuration.OnlineHelpUrl);
        }

        /// <summary>
        /// Gets the copyright notice for the current year.
        /// </summary>
        protected string GetCopyrightMessageInternal()
        {
            return string.Format(CultureInfo.InvariantCulture, new WebSiteConfiguration().CopyrightMessage, DateTime.Now.Year);
        }

        /// <summary>
        /// Records the error the client reports under its id, in the log and as a report file
        /// under App_Data/Logs/ErrorReports for support to read, and gives the support site's address
        /// for the error.
        /// </summary>
        protected string PostErrorInformationToSupportWebsite(string errorId, string exceptionType, string message, string stackTrace)
        {
            var id = string.IsNullOrWhiteSpace(errorId) ? Guid.NewGuid().ToString("N") : errorId.Trim();
            var fileName = new string(id.Select(c => char.IsLetterOrDigit(c) || c == '-' ? c : '_').ToArray());
            var folder = Directory.CreateDirectory(Path.Combine(ApplicationFolders.AppData, "Logs", "ErrorReports")).FullName;
            System.IO.File.WriteAllText(Path.Combine(folder, fileName + ".txt"),
                                        string.Format("Error: {0}\nTechnician: {1}\nType: {2}\nMessage: {3}\nStack trace:\n{4}\n",
                                                      id, ClientCredentials == null ? string.Empty : ClientCredentials.Login, exceptionType, message, stackTrace));
            Log.Error("Client error {0} reported: {1}: {2}", id, exceptionType, message);
            return ToAbsoluteUrl(string.Format(CultureInfo.InvariantCulture, new WebSiteConfiguration().SupportWebSiteUrl, Uri.EscapeDataString(id)));
        }

        private string ToAbsoluteUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || Uri.IsWellFormedUriString(url, UriKind.Absolute))
            {
                return url;
            }
            return Url.Content("~/" + url.TrimStart('/', '~'));
        }

        /// <summary>
        /// Gets plain text as an HTML fragment: encoded, with each line break as a break tag.
        /// </summary>
        public static string FormatMultiLineString(string text)
        {
            return HttpUtility.HtmlEncode(text).Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "<br />");
        }

        /// <summary>
        /// Reads the stream to its end.
        /// </summary>
        public static byte[] ReadFromStream(Stream stream)
        {
            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// The longest mailto: address that mail programs are sure to take.
        /// </summary>
        private const int MaxMailToLength = 2000;

        /// <summary>
        /// Builds an HTML link, with the label as its text, that opens the message in the mail
        /// program: its recipients, copies, subject and body. False when the message is too long
        /// for a mailto: address; the link then carries it without its body.
        /// </summary>
        protected bool BuildMailToLink(string label, Message message, out string link)
        {
            var url = BuildMessageMailToUrl(message, true);
            bool success = url.Length <= MaxMailToLength;
            if (!success)
            {
                url = BuildMessageMailToUrl(message, false);
            }
            link = string.Format("<a href=\"{0}\">{1}</a>", HttpUtility.HtmlAttributeEncode(url), HttpUtility.HtmlEncode(label));
            return success;
        }

        private static string BuildMessageMailToUrl(Message message, bool includeBody)
        {
            var url = new System.Text.StringBuilder("mailto:");
            url.Append(string.Join(";", message.ToAddresses.Select(a => Uri.EscapeDataString(a).Replace("%40", "@"))));
            var fields = new List<string>();
            if (message.CcAddresses.Count > 0)
            {
                fields.Add("cc=" + Uri.EscapeDataString(string.Join(";", message.CcAddresses)));
            }
            if (message.BccAddresses.Count > 0)
            {
                fields.Add("bcc=" + Uri.EscapeDataString(string.Join(";", message.BccAddresses)));
            }
            if (!string.IsNullOrEmpty(message.Subject))
            {
                fields.Add("subject=" + Uri.EscapeDataString(message.Subject));
            }
            if (includeBody && !string.IsNullOrEmpty(message.Body))
            {
                fields.Add("body=" + Uri.EscapeDataString(message.Body));
            }
            if (fields.Count > 0)
            {
                url.Append("?").Append(string.Join("&", fields));
            }
            return url.ToString();
        }

        /// <summary>
        /// Gets a mailto: address for the recipients, with the subject when one is given.
        /// </summary>
        protected static string BuildMailToUrl(string mailTo, string subject)
        {
            var url = "mailto:" + Uri.EscapeDataString(mailTo ?? string.Empty).Replace("%40", "@").Replace("%3B", ";");
            if (!string.IsNullOrEmpty(subject))
            {
                url += "?subject=" + Uri.EscapeDataString(subject);
            }
            return url;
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
