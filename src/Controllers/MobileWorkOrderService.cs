/*
 * Formats work order details for a mobile client as JSON strings, overriding the formatting hooks
 * of WorkOrderService. Notes, assignments, attachments and change-control data are each built into
 * an array or object and passed through System.Web.Helpers.Json.Encode. Each of these returns an
 * empty string when there is nothing to show. The constructor turns off the base class defaults
 * for name encoding, value encoding and newline tagging. The assignment and change-management
 * lookups create their business objects from credentials and dispose them within the same call.
 */
namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using TrackIt.Application.Web.Base.Controllers;
    using TrackIt.Application.Web.Base.Models;
    using TrackIt.Application.Web.TrackItWeb.Models;
    using TrackIt.Business.ChangeManagement;
    using TrackIt.Business.HelpDesk;
    using TrackIt.Core.BOM.Common;
    using TrackIt.Core.BOM.HelpDesk;
    using TrackIt.Core.BOM.Notification;
    using TrackIt.Core.Licensing;
    using TrackIt.Utility.Common.Logging;

    public class MobileWorkOrderService : WorkOrderService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MobileWorkOrderService" /> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        public MobileWorkOrderService(TrackItController controller) : base(controller)
        {
            this.DefaultEncodeName = false;
            this.DefaultEncodeValue = false;
            this.DefaultTagifyNewLine = false;
        }

        /// <summary>
        /// Formats the date field label.
        /// </summary>
        /// <param name="metadataId">The metadata identifier.</param>
        /// <returns></returns>
        protected override string FormatDateFieldLabel(int metadataId)
        {
            return this.Controller.FormatDateFieldLabel(metadataId, false);
        }

        /// <summary>
        /// Formats the date.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <returns></returns>
        protected override string FormatDate(DateTime? dateTime)
        {
            // A null date encodes as the JSON literal null; a real value uses the serializer's
            // DateTime format rather than a display string.
            return System.Web.Helpers.Json.Encode(dateTime);
        }

        /// <summary>
        /// Formats the notes.
        /// </summary>
        /// <param name="notes">The notes.</param>
        /// <returns></returns>
        protected override string FormatNotes(IEnumerable<WorkOrderNote> notes)
        {
            string result = string.Empty;
            // An empty collection yields an empty string rather than "[]"; otherwise the notes are
            // listed newest first by CreatedDate.
            if (notes.Count() > 0)
            {
                // Each note becomes a flat anonymous object. The category falls back to an empty
                // string when it is missing or has no localized description, and the note type is
                // sent as its integer value.
                result = System.Web.Helpers.Json.Encode(notes.OrderByDescending(note => note.CreatedDate).Select(note => new
                {
                    CreatedDate = note.CreatedDate,
                    CreatedBy = note.CreatedBy,
                    IsPrivate = note.IsPrivate,
                    Category = (note.Category != null && !string.IsNullOrEmpty(note.Category.LocalizedDescription)) ? note.Category.LocalizedDescription : string.Empty,
                    NoteType = (int)note.WorkOrderNoteType,
                    RecipientType = note.RecipientType,
                    IsMessageNote = note.IsTextMessage,
                    MessageType = note.MessageNoteState,
                    Text = note.Text
                }).ToArray());
            }
            return result;
        }

        /// <summary>
        /// Formats the assignments.
        /// </summary>
        /// <param name="workOrder">The work order.</param>
        /// <returns></returns>
        protected override string FormatAssignments(WorkOrder workOrder)
        {
            // The HelpDesk instance is created from the session's credentials and is disposed once
            // the result is returned.
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(this.DatabaseSession.Credentials))
            {
                string result = string.Empty;

                AssignmentCollection assignments = helpDesk.FindAllAssignments(this.DatabaseSession, workOrder.Id);
                // Only the Id and Summary of each assignment are sent; when there are no
                // assignments the result stays empty.
                if (assignments.Count > 0)
                {
                    result = System.Web.Helpers.Json.Encode(assignments.Select(assignment => new
                    {
                        Id = assignment.Id,
                        Summary = assignment.Summary
                    }).ToArray());
                }
                return result;
            }
        }

        /// <summary>
        /// Formats the attachments.
        /// </summary>
        /// <param name="workOrder">The work order.</param>
        /// <param name="print"></param>
        /// <returns></returns>
        protected override string FormatAttachments(WorkOrder workOrder, bool print)
        {
            string result = string.Empty;
            if (workOrder.Attachments.Count > 0)
            {
                // Each attachment is sent as an AttachmentDTO marked as a work order attachment,
                // carrying its name, size, creator and creation date, and last modifier and last
                // modified date.
                result = System.Web.Helpers.Json.Encode(workOrder.Attachments.Select(attachment => new AttachmentDTO(BaseAttachmentType.WorkOrder,
                                                                                                attachment.Name,
                                                                                                attachment.Size,
                                                                                                attachment.CreatedBy,
                                                                                                attachment.CreationDate,
                                                                                                attachment.LastModifiedBy,
                                                                                                attachment.LastModifiedDate)).ToArray());
            }
            return result;
        }

        /// <summary>
        /// Formats the change management.
        /// </summary>
        /// <param name="workOrderId">The work order id.</param>
        /// <returns></returns>
        protected override string FormatChangeManagement(int workOrderId)
        {
            string result = string.Empty;
            try
            {
                // The license check runs first, and its Licensing object is disposed before any
                // change-management call. When no license is returned, or the item is not
                // licensed, the method returns the empty string.
                bool licensed;
                using (Licensing licensing = LicensingFactory.GetInstance(this.ClientCredentials))
                {
                    License license = licensing.GetLicense();
                    licensed = (license != null) && license.IsItemLicensed(LicenseItemName.ChangeManagement);
                }
                if (licensed)
                {
                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(this.ClientCredentials))
                    {
                        TrackIt.Core.BOM.ChangeManagement.RequestForChange requestForChange;
                        using (this.DatabaseSession.Connect())
                        {
                            // IsChangeControlled reports whether the work order is under change
                            // control and also returns the linked request for change, which is
                            // then encoded as a RequestForChangeDTO.
                            if (changeManagement.IsChangeControlled(this.DatabaseSession, workOrderId, out requestForChange))
                            {
                                result = System.Web.Helpers.Json.Encode(new RequestForChangeDTO(this.ClientCredentials, requestForChange, false));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures anywhere in the license check, lookup or encoding are logged with the
                // work order id and not rethrown, so the caller receives the empty string.
                Log.Error(ex, "Error formatting Change Management fields for Work Order {0}", workOrderId);
            }
            return result;
        }
    }
}
