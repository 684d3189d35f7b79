/*
 * Exposes change management actions to the web client: request-for-change previews and printing,
 * policy previews, opening a request, answering an information request, reassigning an approver
 * and building approver e-mail links. Each data action connects a database session and gets a
 * ChangeManagement business object from its factory with the caller's ClientCredentials, and using
 * blocks dispose both. The JSON actions turn any failure into a JsonActionException tagged with a
 * ChangeManagementWebErrorCode, while the HTML actions catch failures and return an error report
 * as content. Actions that write save the session first, then reread the request for change
 * through a child session and return its updated DTO.
 */
using System;
using System.Web;
using System.Web.Mvc;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Core.SessionManagement;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Business.ChangeManagement;
using TrackIt.Core.BOM.Notification;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    public class ChangeManagementController : TrackItWebController
    {
        /// <summary>
        /// Returns an empty success result and reads neither id nor the database.
        /// </summary>
        public JsonResult GetRequestForChangePreviewNote(int id)
        {
            return this.JsonSuccessResult();
        }

        [RequiresDBSession]
        [Compress]
        public ContentResult GetRequestForChangePreview(int id)
        {
            string documentDisplayHtml;

            try
            {
                // The value Connect returns is held here only so the using block disposes it; the
                // business call is given the DatabaseSession property.
                using (DBSession newSession = DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                    {
                        documentDisplayHtml = changeManagementBusiness.GetRequestForChangePreview(DatabaseSession, id);
                    }
                }
            }
            catch (JsonActionException jsonActionException)
            {
                documentDisplayHtml = this.BuildErrorHtmlReport(jsonActionException);
            }
            catch (Exception exception)
            {
                documentDisplayHtml = BuildErrorHtmlReport(new JsonActionException(exception, ChangeManagementWebErrorCode.GetRequestForChangePreview, id));
            }
                
            return Content(documentDisplayHtml);
        }

        [Compress]
        public ContentResult PrintRequestForChange()
        {
            string documentDisplayHtml;
            // Starts as null so the catch block can pass it even when reading or decoding the ids
            // fails before it is assigned.
            TrackIt.Core.BOM.IdCollection requestsForChange = null;

            try
            {
                // Reads the ids request parameter as a string, with null passed as the default,
                // and decodes it as JSON into an IdCollection of request-for-change ids.
                requestsForChange = Json.Decode<TrackIt.Core.BOM.IdCollection>(TrackIt.Application.Web.Framework.Mvc.TrackItBaseController.GetRequestParam<string>(Request, "ids", null));

                TrackIt.Application.Web.Base.Controllers.ReportControllerService reportService = new TrackIt.Application.Web.Base.Controllers.ReportControllerService(this);

                // Builds an embedded PDF from the CM_RFC.rpt report, passing the
                // ChangeRequest.ChangeRequestId field name together with the decoded ids, and
                // keeps the resulting HTML for the response.
                documentDisplayHtml = reportService.CreateEmbeddedPdfReport("CM_RFC.rpt", "ChangeRequest.ChangeRequestId", requestsForChange);  
            }
            catch (Exception exception)
            {
                // The error report receives the decoded ids along with the print error code, or
                // null if decoding failed.
                documentDisplayHtml = BuildErrorHtmlReport(exception, ChangeManagementWebErrorCode.PrintRequestForChange, requestsForChange);
            }

            return Content(documentDisplayHtml);
        }

        [Compress]
        [RequiresDBSession]
        public JsonResult GetChangeManagementPolicyPreview(int id)
        {
            try
            {
                using (DBSession newSession = DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                    {
                        ChangeManagementPolicy changeManagementPolicy = changeManagementBusiness.GetChangeManagementPolicy(DatabaseSession, id);

                        // The preview text is HTML-encoded before it goes into the JSON result, so
                        // the client receives escaped text rather than markup.
                        string documentDisplayHtml = HttpUtility.HtmlEncode(changeManagementBusiness.GetChangeManagementPolicyPreview(changeManagementPolicy));

                        return JsonSuccessResult(new { preview = documentDisplayHtml });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, ChangeManagementWebErrorCode.GetChangeManagementPolicyPreview, id);
            }
        }

        [RequiresDBSession]
        public JsonResult OpenRequestForChange(int id)
        {
            try
            {
                // Here the business object is created before the session is connected; both are
                // still disposed before the method returns or throws.
                using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                {
                    using (DBSession newSession = DatabaseSession.Connect())
                    {
                        RequestForChange requestForChange = changeManagementBusiness.GetRequestForChange(DatabaseSession, id);

                        // Every action here that returns a RequestForChangeDTO passes true as this
                        // third argument.
                        RequestForChangeDTO requestForChangeDTO = new RequestForChangeDTO(ClientCredentials, requestForChange, true);

                        return JsonSuccessResult(requestForChangeDTO);
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, ChangeManagementWebErrorCode.OpenRequestForChange, id);
            }
        }

        [RequiresDBSession]
        [ValidateInput(false)]
        public JsonResult RespondToInformationRequest(int decisionId, string noteText)
        {
            try
            {
                using (DBSession newSession = DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                    {
                        changeManagementBusiness.RespondToInformationRequest(DatabaseSession, decisionId, TechnicianInfo.Name, noteText);
                        // Saving comes before the child session is opened, so the decision and its
                        // request for change are reread after the response has been written.
                        DatabaseSession.SaveChanges();

                        // A child of the current session is opened and connected only to read the
                        // updated decision; its request for change becomes the DTO sent back to
                        // the client.
                        using (DBSession childSession = DatabaseSession.OpenChild().Connect())
                        {
                            RequestForChange requestForChange = changeManagementBusiness.GetDecision(childSession, decisionId).RequestForChange;

                            RequestForChangeDTO requestForChangeDTO = new RequestForChangeDTO(ClientCredentials, requestForChange, true);

                            return JsonSuccessResult(requestForChangeDTO);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // No argument is passed because this code's default message has no placeholder.
                throw new JsonActionException(exception, ChangeManagementWebErrorCode.RespondToInformationRequest);
            }
        }

        [RequiresDBSession]
        public JsonResult ChangeApprover(int decisionId, int userId)
        {
            try
            {
                using (DBSession newSession = DatabaseSession.Connect())
                {
                    // Declared outside the administration block so the user loaded there is still
                    // available after that business object is disposed.
                    TrackIt.Core.BOM.Administration.User approver = null;

                    using (Business.Administration.Administration administrationBusiness = Business.Administration.AdministrationFactory.GetInstance(ClientCredentials))
                    {
                        approver = administrationBusiness.GetUser(DatabaseSession, userId);
                    }

                    using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                    {
                        // The reassignment receives the loaded User object rather than the userId.
                        // It runs on the same session, which is saved before the child-session
                        // reread.
                        changeManagementBusiness.ReassignDecisionReviewer(DatabaseSession, decisionId, approver);
                        DatabaseSession.SaveChanges();

                        using (DBSession childSession = DatabaseSession.OpenChild().Connect())
                        {
                            RequestForChange requestForChange = changeManagementBusiness.GetDecision(childSession, decisionId).RequestForChange;

                            RequestForChangeDTO requestForChangeDTO = new RequestForChangeDTO(ClientCredentials, requestForChange, true);

                            return JsonSuccessResult(requestForChangeDTO);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, ChangeManagementWebErrorCode.ChangeApprover, decisionId);
            }
        }

        [RequiresDBSession]
        public JsonResult BuildApproverEmailMessage(int decisionId)
        {
            try
            {
                using (DBSession newSession = DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                    {
                        Decision decision = changeManagementBusiness.GetDecision(DatabaseSession, decisionId);

                        // The notifier builds the reviewer message for this decision from the same
                        // session; nothing is saved, since both e-mail actions only read.
                        Message message = ChangeManagementNotifier.BuildReviewerManualEmailMessage(DatabaseSession, decision);

                        string link;
                        // BuildMailToLink fills link from the localized label and the message and
                        // returns whether a mailto link is available; both values are sent so the
                        // client can tell the cases apart.
                        bool mailtoAvailable = BuildMailToLink(Localizer.GetLabelLocalized(8476), message, out link);

                        return JsonSuccessResult(new { linkToMessage = link, mailtoAvailable = mailtoAvailable });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, ChangeManagementWebErrorCode.BuildApproverEmailMessage);
            }
        }

        [RequiresDBSession]
        public JsonResult BuildApproversEmailMessage(int requestForChangeId)
        {
            try
            {
                using (DBSession newSession = DatabaseSession.Connect())
                {
                    using (ChangeManagement changeManagementBusiness = TrackIt.Business.ChangeManagement.ChangeManagementFactory.GetInstance(ClientCredentials))
                    {
                        RequestForChange requestForChange = changeManagementBusiness.GetRequestForChange(DatabaseSession, requestForChangeId);

                        // Works like the single-approver version, but the message is built from
                        // the whole request for change rather than from one decision.
                        Message message = ChangeManagementNotifier.BuildReviewersManualEmailMessage(DatabaseSession, requestForChange);

                        string link;
                        bool mailtoAvailable = BuildMailToLink(Localizer.GetLabelLocalized(8476), message, out link);

                        return JsonSuccessResult(new { linkToMessage = link, mailtoAvailable = mailtoAvailable });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, ChangeManagementWebErrorCode.BuildApproversEmailMessage);
            }
        }
    }

    /// <summary>
    /// Error codes for this controller's actions. The private constructor makes the static fields
    /// below the only instances, each pairing a Web.ChangeManagement code string with a default
    /// message.
    /// </summary>
    public sealed class ChangeManagementWebErrorCode : ErrorCode
    {
        [DefaultErrorMessage("Failed to generate preview for Request for Change {0}.")]
        public static readonly ChangeManagementWebErrorCode GetRequestForChangePreview = new ChangeManagementWebErrorCode("Web.ChangeManagement.001");

        [DefaultErrorMessage("Failed to print Request for Change {0}.")]
        public static readonly ChangeManagementWebErrorCode PrintRequestForChange = new ChangeManagementWebErrorCode("Web.ChangeManagement.002");

        [DefaultErrorMessage("Failed to generate preview for Change Management Policy {0}.")]
        public static readonly ChangeManagementWebErrorCode GetChangeManagementPolicyPreview = new ChangeManagementWebErrorCode("Web.ChangeManagement.003");

        [DefaultErrorMessage("Error opening Request for Change {0}.")]
        public static readonly ChangeManagementWebErrorCode OpenRequestForChange = new ChangeManagementWebErrorCode("Web.ChangeManagement.004");

        [DefaultErrorMessage("Failed to respond to information request.")]
        public static readonly ChangeManagementWebErrorCode RespondToInformationRequest = new ChangeManagementWebErrorCode("Web.ChangeManagement.006");

        [DefaultErrorMessage("Failed to change Approver.")]
        public static readonly ChangeManagementWebErrorCode ChangeApprover = new ChangeManagementWebErrorCode("Web.ChangeManagement.007");

        [DefaultErrorMessage("Failed to build E-mail Message for Approver.")]
        public static readonly ChangeManagementWebErrorCode BuildApproverEmailMessage = new ChangeManagementWebErrorCode("Web.ChangeManagement.008");

        [DefaultErrorMessage("Failed to build E-mail Message for Approvers.")]
        public static readonly ChangeManagementWebErrorCode BuildApproversEmailMessage = new ChangeManagementWebErrorCode("Web.ChangeManagement.009");

        private ChangeManagementWebErrorCode(string code) : base(code) { }
    }
}
