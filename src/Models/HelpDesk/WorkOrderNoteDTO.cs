/*
 * Carries a work order note between the web layer and the help desk business object. The
 * constructor reads a WorkOrderNote and fills both plain fields and derived display values: a
 * preview text, localized type and category labels, a sent-message header and a message type.
 * UpdateWorkOrderNote goes the other way. It writes the editable fields back onto an existing note
 * and looks up the category through the help desk service. For email notes it then rebuilds
 * subject and body, either from a help desk notification template or from a change-management
 * reviewer message. All instances share one lazily created static localizer, and the two date
 * fields are stored as given and converted to local time only when read.
 */
using System;
using System.Text;
using System.Web;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Utility.Common;

namespace TrackIt.Application.Web.TrackItWeb.Models.HelpDesk
{
    /// <summary>
    ///     Simplified data transfer object of a work order note
    /// </summary>
    public class WorkOrderNoteDTO
    {
        #region Fields

        private DateTime _createdDate;

        private DateTime _lastModifiedDate;

        #endregion

        #region Properties

        private static ILocalizer _localizer;
        /// <summary>
        /// Created on the first read and then kept in the static field, so every instance shares
        /// it; every localized label in this class is fetched through it.
        /// </summary>
        private static ILocalizer Localizer
        {
            get
            {
                if (_localizer == null) {
                    _localizer = Core.Localization.Localization.GetDefaultLocalizer();
                }

                return _localizer;
            }
        }

        public int? CategoryId { get; set; }

        public string CreatedBy { get; set; }

        /// <summary>
        /// Reads return local time. UpdateWorkOrderNote copies the stored LastModifiedDate back
        /// into a note as it was given, not its local time.
        /// </summary>
        public DateTime CreatedDate
        {
            // ToLocalTime treats an Unspecified kind as UTC and returns a Local kind unchanged, so
            // the stored value's kind decides whether a shift happens.
            get { return _createdDate.ToLocalTime(); }
            set { _createdDate = value; }
        }

        public bool IsPrivate { get; set; }

        public string LastModifiedBy { get; set; }

        public DateTime LastModifiedDate
        {
            get { return _lastModifiedDate.ToLocalTime(); }
            set { _lastModifiedDate = value; }
        }

        public int? NoteId { get; set; }

        public string FullText { get; set; }
        
        public WorkOrderNoteType WorkOrderNoteTypeId { get; set; }

        public string ToAddress { get; set; }

        public string CcAddress { get; set; }

        public string BccAddress { get; set; }

        public bool IsTextMessage { get; set; }

        public bool IncludeAttachments { get; set; }

        public RecipientType RecipientType { get; set; }

        public int? DecisionId { get; set; }

        public int? RequestForChangeId { get; set; }

        // Calculated properties

        public string CategoryLocalized { get; private set; }

        public string ShortText { get; private set; }

		public string WorkOrderNoteTypeLocalized { get; private set; }

        /// <summary>
        /// Set only by the constructor, and true only when ShortText is really shorter than the
        /// full text.
        /// </summary>
        public bool IsNoteTruncated { get; private set; }

        public string TemplateText { get; private set; }

        public string HeaderText { get; private set; }

        public MessageNoteState MessageNoteState { get; private set; }

        public DateTime? MessageSentDate { get; private set; }

        public MessageType MessageType { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        ///     Prevent the use of the explicit constructor when possible
        /// </summary>
        public WorkOrderNoteDTO() { }

        /// <summary>
        /// The note must not be null. Every derived property is computed here once, so later
        /// changes to the public fields do not refresh ShortText, HeaderText or MessageType.
        /// </summary>
        public WorkOrderNoteDTO(WorkOrderNote note)
        {           
            // Get the truncated text
            string shortText;
            IsNoteTruncated = TryTruncateWorkOrderNoteText(note, out shortText);

            NoteId = note.Id;
            CreatedBy = note.CreatedBy;
            CreatedDate = note.CreatedDate;
            LastModifiedBy = note.LastModifiedBy;
            LastModifiedDate = note.LastModifiedDate;
            WorkOrderNoteTypeId = note.WorkOrderNoteType;
            WorkOrderNoteTypeLocalized = GetWorkOrderNoteTypeLocalized(note.WorkOrderNoteType);
            // A note without a category gives a null CategoryId and an empty label rather than
            // null.
            CategoryId = (note.Category != null) ? (int?) note.Category.Id : null;
            CategoryLocalized = (note.Category != null) ? note.Category.LocalizedDescription : string.Empty;
            IsPrivate = note.IsPrivate;
            FullText = note.Text;
            ShortText = shortText;
            ToAddress = note.ToAddress;
            CcAddress = note.CcAddress;
            BccAddress = note.BccAddress;
            IsTextMessage = note.IsTextMessage;
            RecipientType = note.RecipientType;
            TemplateText = GetTemplateText(note);
            HeaderText = BuildSentMessageHeader(note);
            MessageNoteState = note.MessageNoteState;
            MessageSentDate = note.MessageSentDate;
            MessageType = GetMessageType(note);
            IncludeAttachments = note.IncludeAttachments;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Changes the given note in memory without saving it. For email notes the work order is
        /// asserted before any field is touched, so a missing work order leaves the note unchanged.
        /// The note type is read from the note itself, not from WorkOrderNoteTypeId.
        /// </summary>
        public void UpdateWorkOrderNote(DBSession dbSession, WorkOrderNote note, WorkOrder workOrder = null)
        {
            if(note.WorkOrderNoteType == WorkOrderNoteType.EmailMessageNote)
            {
                ValueUtility.AssertNotNullObject("workOrder", workOrder);
            }

            WorkOrderNoteCategory category = null;
            // Without a CategoryId the category stays null, which clears any category the note
            // had.
            if (CategoryId.HasValue) {
                using (var helpDesk = Business.HelpDesk.HelpDeskFactory.GetInstance(dbSession.Credentials)) {
                    category = helpDesk.GetWorkOrderNoteCategory(dbSession, CategoryId);
                }
            }

            // Prepare fields for save
            note.Category = category;
            note.LastModifiedBy = LastModifiedBy;
            note.LastModifiedDate = _lastModifiedDate;
            // FullText is HTML-decoded before storing, so for example "&lt;b&gt;" is saved as
            // "<b>".
            note.Text = HttpUtility.HtmlDecode(FullText);
            note.IsPrivate = IsPrivate;
            note.IsTextMessage = IsTextMessage;
            note.ToAddress = ToAddress;
            note.IncludeAttachments = IncludeAttachments;
            // RecipientType is copied before the email step because
            // UpdateEmailMessageWorkOrderNote switches on note.RecipientType, not on this DTO's
            // value.
            note.RecipientType = RecipientType;

            // For text messages the note's Cc and Bcc addresses keep whatever values they already
            // had.
            if(!note.IsTextMessage) {
                note.CcAddress = CcAddress;
                note.BccAddress = BccAddress;
            }

            // Special handling for an EmailMessageWorkOrderNote since the MessageSubject and MessageTemplateText 
            //  both need to be set
            if(note.WorkOrderNoteType == WorkOrderNoteType.EmailMessageNote)
            {
                // Runs after all fields are copied, so the message builders see the updated
                // addresses, recipient type and text.
                UpdateEmailMessageWorkOrderNote(dbSession, ((EmailMessageWorkOrderNote)note), workOrder);
            }
        }

        /// <summary>
        /// Returns the note's stored template text for every state except EmailMessageNote, which
        /// yields an empty string.
        /// </summary>
        internal static string GetTemplateText(WorkOrderNote note)
        {
            if(note.MessageNoteState != MessageNoteState.EmailMessageNote)
            {
                return note.MessageTemplateText;
            }
            else
            {
                return String.Empty;
            }
        }

        internal static string BuildSentMessageHeader(WorkOrderNote workOrderNote)
        {
            // Unsaved notes (Id 0), non-email notes and notes still in state EmailMessageNote get
            // an empty header.
            if (workOrderNote.Id == 0 || workOrderNote.WorkOrderNoteType != WorkOrderNoteType.EmailMessageNote || workOrderNote.MessageNoteState == MessageNoteState.EmailMessageNote)
            {
                return String.Empty;
            }

            var sb = new StringBuilder();
            // A date line is written only when a sent date exists and the state is either in
            // progress or sent; any other state adds no date line even when a date is present.
            if (workOrderNote.MessageSentDate != null)
            {
                if (workOrderNote.MessageNoteState == MessageNoteState.MessageSendingInProgress)
                {
                    sb.AppendLine(String.Format(Localizer.GetLabelLocalized(8557), workOrderNote.MessageSentDate.Value)); // sending started
                }

                if (workOrderNote.MessageNoteState == MessageNoteState.MessageSent)
                {
                    sb.AppendLine(String.Format(Localizer.GetLabelLocalized(8556), workOrderNote.MessageSentDate.Value)); // email sent
                }
            }

            // The To line is always written. Each later part is preceded by AppendLine, so there
            // is no trailing newline. For example, a sent email with a Cc gives four lines (date,
            // To, Cc, Subject), while a text message without Cc gives only date and To. Bcc never
            // appears.
            sb.AppendFormat(Localizer.GetLabelLocalized(8558), workOrderNote.ToAddress); // to "{0}"
            if (!String.IsNullOrEmpty(workOrderNote.CcAddress))
            {
                sb.AppendLine();
                sb.AppendFormat(Localizer.GetLabelLocalized(8559), workOrderNote.CcAddress); // cc "{0}"
            }

            if (!workOrderNote.IsTextMessage)
            {
                sb.AppendLine();
                sb.AppendFormat(Localizer.GetLabelLocalized(8560), workOrderNote.MessageSubject); // subject "{0}"
            }

            return sb.ToString();
        }

        /// <summary>
        /// Method to determine the message type from the recipient of the note
        /// </summary>
        /// <param name="workOrderNote">The work order note</param>
        private MessageType GetMessageType(WorkOrderNote workOrderNote)
        {
            // Requestor maps to EmailRequestor, and Responder maps by IsTextMessage. Every other
            // recipient type, including Approver, maps to EmailApprover.
            switch (workOrderNote.RecipientType)
            {
                case RecipientType.Requestor:
                    return MessageType.EmailRequestor;
                case RecipientType.Responder:
                    return workOrderNote.IsTextMessage ? MessageType.TextTechnician : MessageType.EmailTechnician;
                default:
                    return MessageType.EmailApprover;
            }
        }

		private string GetWorkOrderNoteTypeLocalized(WorkOrderNoteType workOrderNoteType)
		{
			// Any note type not listed falls back to one generic label.
			switch (workOrderNoteType)
			{
				case WorkOrderNoteType.CommonNote:
					return Localizer.GetLabelLocalized(1281);
				case WorkOrderNoteType.CommonCommitNote:
					return Localizer.GetLabelLocalized(1282);
				case WorkOrderNoteType.EmailMessageNote:
					return Localizer.GetLabelLocalized(8609);
				default:
					return Localizer.GetLabelLocalized(2877);
			}
		}

        /// <summary>
        /// The out value is empty for null or empty text. Otherwise it is the preview when the text
        /// was shortened and the untouched full text when it was not.
        /// </summary>
        private bool TryTruncateWorkOrderNoteText(WorkOrderNote workOrderNote, out string noteText)
        {
            var wasShortened = false;

            if(String.IsNullOrEmpty(workOrderNote.Text))
            {
                noteText = String.Empty;
            }
            else
            {
                // Shorten the note message
                noteText = workOrderNote.Text.Shorten(500, 5, "...");

                // Compared against the trimmed length so that trailing whitespace alone does not
                // count as truncation. For example, if Shorten returned "Hello" for "Hello   ",
                // both lengths are 5, the result is false and the full text is kept.
                wasShortened = noteText.Length < workOrderNote.Text.TrimEnd().Length;

                // If text was not shortened, just return full query message
                if (!wasShortened)
                    noteText = workOrderNote.Text;
            }

            return wasShortened;
        }

        /// <summary>
        /// Overwrites the note's subject and template text with those of a freshly built message,
        /// discarding what the note held before.
        /// </summary>
        private void UpdateEmailMessageWorkOrderNote(DBSession dbSession, EmailMessageWorkOrderNote note, WorkOrder workOrder)
        {
            Message message;

            switch (note.RecipientType)
            {
                // Requestor and Responder notes use the help desk template, built from the work
                // order and the already-updated note.
                case RecipientType.Requestor:
                case RecipientType.Responder:
                    using (var helpDesk = Business.HelpDesk.HelpDeskFactory.GetInstance(dbSession.Credentials)) {
                        message = helpDesk.BuildManualNotificationMessageFromTemplate(dbSession, workOrder, note);
                    }
                    
                    break;

                case RecipientType.Approver:
                    // With a DecisionId the message is built from that decision. Otherwise
                    // RequestForChangeId must have a value, and the message is built from that
                    // request for change.
                    if (DecisionId != null) {
                        using (var changeManagement = Business.ChangeManagement.ChangeManagementFactory.GetInstance(dbSession.Credentials)) {
                            var decision = changeManagement.GetDecision(dbSession, DecisionId.Value);
                            message = Business.ChangeManagement.ChangeManagementNotifier.BuildReviewerManualEmailMessage(dbSession, decision);
                        }
                    } else {
                        using (var changeManagement = Business.ChangeManagement.ChangeManagementFactory.GetInstance(dbSession.Credentials)) {
                            var requestForChange = changeManagement.GetRequestForChange(dbSession, RequestForChangeId.Value);
                            message = Business.ChangeManagement.ChangeManagementNotifier.BuildReviewersManualEmailMessage(dbSession, requestForChange);
                        }
                    }

                    break;

                default:
                    // Any other recipient type throws here, after UpdateWorkOrderNote has already
                    // changed the note's other fields.
                    throw new NotSupportedException();
            }

            note.MessageSubject = message.Subject;
            note.MessageTemplateText = message.Body;
        }

        #endregion
    }
}
