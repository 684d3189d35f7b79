/*
 * Builds one labelled print property of a work order from a field key, as the client's field lists
 * send it. GetPrintRecordProperty matches the key against the name constants, takes the label from
 * a numeric label id, and reads the value from the work order, its lookups, its first invoice line
 * item or its text user-defined fields. Date fields go through FormatDate and
 * FormatDateFieldLabel. Notes, assignments, attachments and the request for change are written by
 * the abstract Format methods, so a derived service decides their markup. Callers ask for one key
 * at a time and can put the results in a PrintRecordData in the order they choose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.HelpDesk;

namespace TrackIt.Application.Web.Base.Controllers
{
    /// <summary>
    /// Turns the fields of a work order into labelled print properties, by the field keys the
    /// client's field lists use. Notes, assignments, attachments and the request for change are
    /// written by the Format methods, which a derived service shapes for its client.
    /// </summary>
    public abstract class WorkOrderService : RecordService
    {
        /// <summary>
        /// These keys are the strings the switch below matches, one case each; changing a value
        /// changes what the client must send for that field.
        /// </summary>
        public const string IdPropertyName = "id";
        public const string SummaryPropertyName = "summary";
        public const string StatusPropertyName = "status";
        public const string PriorityPropertyName = "priority";
        public const string TypePropertyName = "type";
        public const string SubTypePropertyName = "subType";
        public const string CategoryPropertyName = "category";
        public const string RequestorPropertyName = "requestor";
        public const string RequestorPhonePropertyName = "requestorPhone";
        public const string AssignedTechnicianPropertyName = "assignedTechnician";
        public const string LocationPropertyName = "location";
        public const string DepartmentPropertyName = "department";
        public const string DepartmentNumberPropertyName = "departmentNumber";
        public const string CreatedDatePropertyName = "createdDate";
        public const string ExpectedCompletionDatePropertyName = "expectedCompletionDate";
        public const string CompletionDatePropertyName = "completionDate";
        public const string HoursPropertyName = "hours";
        public const string ChargePropertyName = "charge";
        public const string CustomText1PropertyName = "customText1";
        public const string CustomText2PropertyName = "customText2";
        public const string NotesPropertyName = "notes";
        public const string AssignmentsPropertyName = "assignments";
        public const string AttachmentsPropertyName = "attachments";
        public const string ChangeManagementPropertyName = "changeManagement";

        protected WorkOrderService(TrackItController controller)
            : base(controller)
        {
        }

        /// <summary>
        /// Gets one field of the work order by its key; an unknown key throws
        /// NotSupportedException.
        /// </summary>
        public PrintRecordProperty GetPrintRecordProperty(string name, WorkOrder workOrder, bool print)
        {
            // The first line item is read before the switch. Every key, including id and summary,
            // therefore needs the work order's invoice to have a line item, not only the location,
            // department, department number, hours and charge keys that use it.
            var lineItem = workOrder.Invoice.LineItems[0];
            switch (name)
            {
                case IdPropertyName:
                    // The identifier is formatted with the invariant culture, so it does not
                    // follow the technician's number format.
                    return CreateProperty(name, FormatFieldLabel(7801), Convert.ToString(workOrder.Identifier, CultureInfo.InvariantCulture));
                case SummaryPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7802), workOrder.Summary);
                case StatusPropertyName:
                    // An unset lookup (status, priority, type, subtype, category, technician,
                    // location, department, department number) gives a null value rather than an
                    // empty string.
                    return CreateProperty(name, FormatFieldLabel(7803), workOrder.Status == null ? null : workOrder.Status.Name);
                case PriorityPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7804), workOrder.Priority == null ? null : workOrder.Priority.Name);
                case TypePropertyName:
                    return CreateProperty(name, FormatFieldLabel(7805), workOrder.Type == null ? null : workOrder.Type.Name);
                case SubTypePropertyName:
                    return CreateProperty(name, FormatFieldLabel(7806), workOrder.SubType == null ? null : workOrder.SubType.Name);
                case CategoryPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7807), workOrder.Category == null ? null : workOrder.Category.Name);
                case RequestorPropertyName:
                    // Requestor is dereferenced without a check, so these two keys expect the work
                    // order to have a requestor; only its phone may be null.
                    return CreateProperty(name, FormatFieldLabel(7808), workOrder.Requestor.FullName);
                case RequestorPhonePropertyName:
                    return CreateProperty(name, FormatFieldLabel(7809), workOrder.Requestor.Phone == null ? null : workOrder.Requestor.Phone.Number);
                case AssignedTechnicianPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7810), workOrder.AssignedTechnician == null ? null : workOrder.AssignedTechnician.Name);
                case LocationPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7811), lineItem.Location == null ? null : lineItem.Location.Name);
                case DepartmentPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7812), lineItem.Department == null ? null : lineItem.Department.Name);
                case DepartmentNumberPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7813), lineItem.DepartmentNumber == null ? null : lineItem.DepartmentNumber.Number);
                case CreatedDatePropertyName:
                    // Each of the three date fields uses the date label and FormatDate, and passes
                    // the same extra arguments to CreateProperty as the four Format-based fields
                    // below.
                    return CreateProperty(name, FormatDateFieldLabel(7814), FormatDate(workOrder.CreatedDate), DefaultEncodeName, false, false);
                case ExpectedCompletionDatePropertyName:
                    return CreateProperty(name, FormatDateFieldLabel(7815), FormatDate(workOrder.ExpectedCompletionDate), DefaultEncodeName, false, false);
                case CompletionDatePropertyName:
                    // The completion date shown is the entered one.
                    return CreateProperty(name, FormatDateFieldLabel(7816), FormatDate(workOrder.EnteredCompletionDate), DefaultEncodeName, false, false);
                case HoursPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7817), FormatNumber(lineItem.Hours));
                case ChargePropertyName:
                    return CreateProperty(name, FormatFieldLabel(7818), FormatNumber(lineItem.Charge));
                case CustomText1PropertyName:
                    // The two custom text fields are the first and second text user-defined
                    // fields; a value that is not a string becomes null through the cast.
                    return CreateProperty(name, FormatFieldLabel(7819), workOrder.UserDefinedFields[UserDefinedFieldType.Text][0].Value as string);
                case CustomText2PropertyName:
                    return CreateProperty(name, FormatFieldLabel(7820), workOrder.UserDefinedFields[UserDefinedFieldType.Text][1].Value as string);
                case NotesPropertyName:
                    // Every note of the work order, from AllNotes, is handed to the derived
                    // FormatNotes.
                    return CreateProperty(name, FormatFieldLabel(7821), FormatNotes(workOrder.AllNotes()), DefaultEncodeName, false, false);
                case AssignmentsPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7822), FormatAssignments(workOrder), DefaultEncodeName, false, false);
                case AttachmentsPropertyName:
                    return CreateProperty(name, FormatFieldLabel(7823), FormatAttachments(workOrder, print), DefaultEncodeName, false, false);
                case ChangeManagementPropertyName:
                    // Only the work order's id is passed, so the derived service must find the
                    // request for change itself.
                    return CreateProperty(name, FormatFieldLabel(7824), FormatChangeManagement(workOrder.Id), DefaultEncodeName, false, false);
                default:
                    // A key with no case, for example a misspelt one, fails here instead of
                    // yielding an empty property.
                    throw new NotSupportedException(string.Format("Property {0} is not supported.", name));
            }
        }

        private string FormatNumber(double? value)
        {
            // "0.##" keeps at most two decimals and drops trailing zeros, with the decimal
            // separator of the technician's culture. For example, 3.0 gives "3", 2.50 gives "2.5",
            // and 1.236 gives "1.24", or "1,24" in a culture with a decimal comma. No value gives
            // null.
            return value.HasValue ? value.Value.ToString("0.##", Controller.Localizer.Culture) : null;
        }

        /// <summary>
        /// Writes the notes of the work order.
        /// </summary>
        protected abstract string FormatNotes(IEnumerable<WorkOrderNote> notes);

        /// <summary>
        /// Writes the assignments of an incident.
        /// </summary>
        protected abstract string FormatAssignments(WorkOrder workOrder);

        /// <summary>
        /// Writes the attachments of the work order.
        /// </summary>
        protected abstract string FormatAttachments(WorkOrder workOrder, bool print);

        /// <summary>
        /// Writes the request for change of a change-controlled work order.
        /// </summary>
        protected abstract string FormatChangeManagement(int workOrderId);
    }
}
