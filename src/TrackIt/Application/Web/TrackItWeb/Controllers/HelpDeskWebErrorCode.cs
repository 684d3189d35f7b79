/*
 * Defines the fixed set of help desk error codes as static instances, each pairing a code string
 * with a default message given by its DefaultErrorMessage attribute. The constructor is private,
 * so no other code can create more codes and these static fields are the whole set. The numbered
 * codes run from Web.HelpDesk.001 to 048 in the order they are declared. Messages containing {0}
 * or {1} expect values for those places, most often the work order concerned.
 */
using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    /// <summary>
    /// Error codes of the help desk web actions.
    /// </summary>
    public sealed class HelpDeskWebErrorCode : ErrorCode
    {
        /// <summary>
        /// Takes only the code string; each field carries its default message in its own attribute.
        /// </summary>
        private HelpDeskWebErrorCode(String code)
            : base(code)
        {
        }

        /// <summary>
        /// Unlike the others, its code ends in the member name rather than a number, so it sits
        /// outside the numbered sequence; {0} identifies the owner of the pending attachments.
        /// </summary>
        [DefaultErrorMessage("Failed to clear the pending attachments of {0}.")]
        public static readonly HelpDeskWebErrorCode ClearPendingAttachments = new HelpDeskWebErrorCode("Web.HelpDesk.ClearPendingAttachments");

        /// <summary>
        /// The message covers linking one or more work orders to an incident.
        /// </summary>
        [DefaultErrorMessage("Error assigning work orders to an incident.")]
        public static readonly HelpDeskWebErrorCode AssignToIncident = new HelpDeskWebErrorCode("Web.HelpDesk.001");

        /// <summary>
        /// Reported when turning an assignment into an incident fails.
        /// </summary>
        [DefaultErrorMessage("Error promoting the assignment to an incident.")]
        public static readonly HelpDeskWebErrorCode PromoteAssignment = new HelpDeskWebErrorCode("Web.HelpDesk.002");

        [DefaultErrorMessage("Error creating a new assignment.")]
        public static readonly HelpDeskWebErrorCode NewAssignment = new HelpDeskWebErrorCode("Web.HelpDesk.003");

        /// <summary>
        /// The message covers deleting one work order or several.
        /// </summary>
        [DefaultErrorMessage("Error deleting work order(s).")]
        public static readonly HelpDeskWebErrorCode DeleteWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.004");

        [DefaultErrorMessage("Error copying the work order.")]
        public static readonly HelpDeskWebErrorCode CopyWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.005");

        /// <summary>
        /// {0} is the work order whose properties failed to load.
        /// </summary>
        [DefaultErrorMessage("Error retrieving the properties of work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetWorkOrderProperties = new HelpDeskWebErrorCode("Web.HelpDesk.006");

        /// <summary>
        /// {0} is the work order whose message addresses failed to load.
        /// </summary>
        [DefaultErrorMessage("Error retrieving the message addresses of work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetNotificationProperties = new HelpDeskWebErrorCode("Web.HelpDesk.007");

        /// <summary>
        /// Takes no argument, while GetWorkOrder below names the work order in {0}.
        /// </summary>
        [DefaultErrorMessage("Failed to open the work order.")]
        public static readonly HelpDeskWebErrorCode OpenWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.008");

        [DefaultErrorMessage("Failed to retrieve work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.009");

        [DefaultErrorMessage("Error creating a new work order.")]
        public static readonly HelpDeskWebErrorCode NewWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.010");

        /// <summary>
        /// {0} is the work order whose change management policy was being checked.
        /// </summary>
        [DefaultErrorMessage("Error checking the change management policy of work order {0}.")]
        public static readonly HelpDeskWebErrorCode CanApplyChangeManagementPolicy = new HelpDeskWebErrorCode("Web.HelpDesk.011");

        /// <summary>
        /// {0} is the work order whose status change was being checked.
        /// </summary>
        [DefaultErrorMessage("Error checking the status change of work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetWorkOrderStatusChangeCriteria = new HelpDeskWebErrorCode("Web.HelpDesk.012");

        [DefaultErrorMessage("Error saving the work order.")]
        public static readonly HelpDeskWebErrorCode SaveWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.013");

        /// <summary>
        /// {0} is the work order that stayed locked.
        /// </summary>
        [DefaultErrorMessage("Failed to unlock the work order {0}.")]
        public static readonly HelpDeskWebErrorCode UnlockWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.014");

        [DefaultErrorMessage("Error retrieving the preview of work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetWorkOrderPreview = new HelpDeskWebErrorCode("Web.HelpDesk.015");

        /// <summary>
        /// States that the work order does not exist rather than reporting a failure, and takes no
        /// argument.
        /// </summary>
        [DefaultErrorMessage("The work order could not be found.")]
        public static readonly HelpDeskWebErrorCode FindWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.016");

        /// <summary>
        /// Speaks to the user directly about missing rights; {0} is the work order they tried to
        /// open.
        /// </summary>
        [DefaultErrorMessage("You do not have the rights to open work order {0}.")]
        public static readonly HelpDeskWebErrorCode InsufficientRights = new HelpDeskWebErrorCode("Web.HelpDesk.017");

        /// <summary>
        /// {0} is the work order; the text concerns only its last note.
        /// </summary>
        [DefaultErrorMessage("Error retrieving the last note of work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetWorkOrderPreviewNote = new HelpDeskWebErrorCode("Web.HelpDesk.018");

        /// <summary>
        /// {0} is the user.
        /// </summary>
        [DefaultErrorMessage("Error retrieving user {0}.")]
        public static readonly HelpDeskWebErrorCode GetUser = new HelpDeskWebErrorCode("Web.HelpDesk.019");

        /// <summary>
        /// {0} is the asset; GetAssetName below covers reading only its name.
        /// </summary>
        [DefaultErrorMessage("Error retrieving asset {0}.")]
        public static readonly HelpDeskWebErrorCode GetAssetInfo = new HelpDeskWebErrorCode("Web.HelpDesk.020");

        [DefaultErrorMessage("Error retrieving the name of asset {0}.")]
        public static readonly HelpDeskWebErrorCode GetAssetName = new HelpDeskWebErrorCode("Web.HelpDesk.021");

        /// <summary>
        /// {0} is the status, not a work order.
        /// </summary>
        [DefaultErrorMessage("Error reading status {0}.")]
        public static readonly HelpDeskWebErrorCode IsWorkOrderStatusClosed = new HelpDeskWebErrorCode("Web.HelpDesk.022");

        /// <summary>
        /// {0} is the work order whose message could not be sent.
        /// </summary>
        [DefaultErrorMessage("Error sending the message of work order {0}.")]
        public static readonly HelpDeskWebErrorCode SendMessage = new HelpDeskWebErrorCode("Web.HelpDesk.023");

        /// <summary>
        /// First of four codes for building messages: a preview, the technician's e-mail, the
        /// technician's text message and the requestor's e-mail; none take arguments.
        /// </summary>
        [DefaultErrorMessage("Error building the message preview.")]
        public static readonly HelpDeskWebErrorCode BuildMessagePreview = new HelpDeskWebErrorCode("Web.HelpDesk.024");

        [DefaultErrorMessage("Error building the e-mail to the technician.")]
        public static readonly HelpDeskWebErrorCode BuildTechnicianEmailMessage = new HelpDeskWebErrorCode("Web.HelpDesk.025");

        [DefaultErrorMessage("Error building the text message to the technician.")]
        public static readonly HelpDeskWebErrorCode BuildTechnicianTextMessage = new HelpDeskWebErrorCode("Web.HelpDesk.026");

        [DefaultErrorMessage("Error building the e-mail to the requestor.")]
        public static readonly HelpDeskWebErrorCode BuildRequestorEmailMessage = new HelpDeskWebErrorCode("Web.HelpDesk.027");

        /// <summary>
        /// {0} is the work order whose audit trail failed to load.
        /// </summary>
        [DefaultErrorMessage("Error retrieving the audit trail of work order {0}.")]
        public static readonly HelpDeskWebErrorCode GetWorkOrderAuditTrail = new HelpDeskWebErrorCode("Web.HelpDesk.028");

        /// <summary>
        /// Starts the run of field-change codes, 029 to 043, one for each work order field; none
        /// take arguments.
        /// </summary>
        [DefaultErrorMessage("Error changing the assigned technician.")]
        public static readonly HelpDeskWebErrorCode ChangeTechnician = new HelpDeskWebErrorCode("Web.HelpDesk.029");

        [DefaultErrorMessage("Error changing the hours.")]
        public static readonly HelpDeskWebErrorCode ChangeHours = new HelpDeskWebErrorCode("Web.HelpDesk.030");

        [DefaultErrorMessage("Error changing the charge.")]
        public static readonly HelpDeskWebErrorCode ChangeCharge = new HelpDeskWebErrorCode("Web.HelpDesk.031");

        /// <summary>
        /// Covers only the requestor's phone number; ChangeRequestor below covers the requestor.
        /// </summary>
        [DefaultErrorMessage("Error changing the requestor's phone number.")]
        public static readonly HelpDeskWebErrorCode ChangeRequestorPhoneNumber = new HelpDeskWebErrorCode("Web.HelpDesk.032");

        [DefaultErrorMessage("Error changing the requestor.")]
        public static readonly HelpDeskWebErrorCode ChangeRequestor = new HelpDeskWebErrorCode("Web.HelpDesk.033");

        [DefaultErrorMessage("Error changing the asset.")]
        public static readonly HelpDeskWebErrorCode ChangeAsset = new HelpDeskWebErrorCode("Web.HelpDesk.034");

        [DefaultErrorMessage("Error changing the priority.")]
        public static readonly HelpDeskWebErrorCode ChangePriority = new HelpDeskWebErrorCode("Web.HelpDesk.035");

        [DefaultErrorMessage("Error changing the type.")]
        public static readonly HelpDeskWebErrorCode ChangeType = new HelpDeskWebErrorCode("Web.HelpDesk.036");

        /// <summary>
        /// The subtype has its own code, apart from the type above.
        /// </summary>
        [DefaultErrorMessage("Error changing the subtype.")]
        public static readonly HelpDeskWebErrorCode ChangeSubType = new HelpDeskWebErrorCode("Web.HelpDesk.037");

        [DefaultErrorMessage("Error changing the category.")]
        public static readonly HelpDeskWebErrorCode ChangeCategory = new HelpDeskWebErrorCode("Web.HelpDesk.038");

        [DefaultErrorMessage("Error changing the location.")]
        public static readonly HelpDeskWebErrorCode ChangeLocation = new HelpDeskWebErrorCode("Web.HelpDesk.039");

        [DefaultErrorMessage("Error changing the department.")]
        public static readonly HelpDeskWebErrorCode ChangeDepartment = new HelpDeskWebErrorCode("Web.HelpDesk.040");

        /// <summary>
        /// Covers the department number, apart from ChangeDepartment, which covers the department
        /// itself.
        /// </summary>
        [DefaultErrorMessage("Error changing the department number.")]
        public static readonly HelpDeskWebErrorCode DepartmentNumberChanged = new HelpDeskWebErrorCode("Web.HelpDesk.041");

        [DefaultErrorMessage("Error changing the expected completion date.")]
        public static readonly HelpDeskWebErrorCode ChangeCompletionDate = new HelpDeskWebErrorCode("Web.HelpDesk.042");

        /// <summary>
        /// Concerns an assignment's billing rather than a field of the work order.
        /// </summary>
        [DefaultErrorMessage("Error changing the assignment's billing.")]
        public static readonly HelpDeskWebErrorCode AssignmentBillingChanged = new HelpDeskWebErrorCode("Web.HelpDesk.043");

        /// <summary>
        /// Covers applying the technician chosen by skill routing.
        /// </summary>
        [DefaultErrorMessage("Error applying the skill routing technician.")]
        public static readonly HelpDeskWebErrorCode ApplySkillRoutingTechnician = new HelpDeskWebErrorCode("Web.HelpDesk.044");

        [DefaultErrorMessage("Error checking access to the technician.")]
        public static readonly HelpDeskWebErrorCode CheckAccessToTechnician = new HelpDeskWebErrorCode("Web.HelpDesk.045");

        /// <summary>
        /// {0} may name more than one work order, as the message's work order(s) allows.
        /// </summary>
        [DefaultErrorMessage("Error printing work order(s) {0}.")]
        public static readonly HelpDeskWebErrorCode PrintWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.046");

        /// <summary>
        /// Its text speaks only of reading the message template.
        /// </summary>
        [DefaultErrorMessage("Error reading the message template.")]
        public static readonly HelpDeskWebErrorCode GetIncludeAttachmentsFlagFromTemplate = new HelpDeskWebErrorCode("Web.HelpDesk.047");

        /// <summary>
        /// The only code with two arguments: {0} is the work order, shown inside escaped quotes,
        /// and {1} is who holds the lock; as the last one declared it carries the highest number,
        /// 048.
        /// </summary>
        [DefaultErrorMessage("An assignment cannot be added to work order \"{0}\": it is locked by {1}.")]
        public static readonly HelpDeskWebErrorCode AddAssignmentToLockedWorkOrder = new HelpDeskWebErrorCode("Web.HelpDesk.048");
    }
}
