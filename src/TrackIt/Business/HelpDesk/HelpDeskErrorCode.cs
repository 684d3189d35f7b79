/*
 * Defines the closed set of help desk error codes: each is a static instance holding a code
 * string, with its default message in the attribute above it. Placeholders such as {0} and {1}
 * take the arguments passed after the code to HelpDeskException, in order, as
 * GetManualNotificationTemplate passes the recipient type for MessageTemplateNotFound.
 */
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Error codes of the help desk business service.
    /// </summary>
    public sealed class HelpDeskErrorCode : ErrorCode
    {
        [DefaultErrorMessage("The incident could not be locked.")]
        public static readonly HelpDeskErrorCode IncidentCouldNotBeLockedError = new HelpDeskErrorCode("HelpDesk.001");

        [DefaultErrorMessage("The assignment could not be locked.")]
        public static readonly HelpDeskErrorCode AssignmentCouldNotBeLockedError = new HelpDeskErrorCode("HelpDesk.002");

        [DefaultErrorMessage("The assignment cannot be reopened while its incident is closed.")]
        public static readonly HelpDeskErrorCode AssignmentCouldNotBeReopenedError = new HelpDeskErrorCode("HelpDesk.003");

        [DefaultErrorMessage("The status is not a closed status.")]
        public static readonly HelpDeskErrorCode InvalidClosedWorkOrderStatusError = new HelpDeskErrorCode("HelpDesk.004");

        [DefaultErrorMessage("The status is not an open status.")]
        public static readonly HelpDeskErrorCode InvalidOpenWorkOrderStatusError = new HelpDeskErrorCode("HelpDesk.005");

        /// <summary>
        /// Takes the number of the work order that was not found.
        /// </summary>
        [DefaultErrorMessage("Work order {0} was not found.")]
        public static readonly HelpDeskErrorCode WorkOrderNotFound = new HelpDeskErrorCode("HelpDesk.006");

        [DefaultErrorMessage("The field {0} is required.")]
        public static readonly HelpDeskErrorCode RequiredFieldMissing = new HelpDeskErrorCode("HelpDesk.007");

        /// <summary>
        /// Takes two arguments: the name of the field, then the value missing from its list.
        /// </summary>
        [DefaultErrorMessage("{0} \"{1}\" is not in its list.")]
        public static readonly HelpDeskErrorCode InvalidLookupValue = new HelpDeskErrorCode("HelpDesk.008");

        /// <summary>
        /// Takes the work order's number, then who holds its lock.
        /// </summary>
        [DefaultErrorMessage("Work order {0} is locked by {1}.")]
        public static readonly HelpDeskErrorCode WorkOrderLocked = new HelpDeskErrorCode("HelpDesk.009");

        [DefaultErrorMessage("Status {0} was not found.")]
        public static readonly HelpDeskErrorCode StatusNotFound = new HelpDeskErrorCode("HelpDesk.010");

        [DefaultErrorMessage("No message template for {0} was found.")]
        public static readonly HelpDeskErrorCode MessageTemplateNotFound = new HelpDeskErrorCode("HelpDesk.011");

        [DefaultErrorMessage("Only an open incident can take assignments: {0}.")]
        public static readonly HelpDeskErrorCode NotAnIncident = new HelpDeskErrorCode("HelpDesk.012");

        /// <summary>
        /// Private, so no code outside this class can add a code; a new error needs a new field
        /// here with a code string not yet taken.
        /// </summary>
        private HelpDeskErrorCode(string code)
            : base(code)
        {
        }
    }
}
