using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using TrackIt.Business.Administration;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The help desk rules that fill work order fields when others change, the policies run on
    /// work orders, and what previews and messages show of them.
    /// </summary>
    public partial class HelpDesk
    {
        #region Policies

        /// <summary>
        /// Runs the lifecycle policy of the work order's type (or the one for any type): names it
        /// on the work order and gives a work order without status the policy's entered status.
        /// </summary>
        public void ExecuteWorkOrderLifecyclePolicy(DBSession session, WorkOrder workOrder)
        {
            var typeName = workOrder.Type == null ? null : workOrder.Type.Name;
            var policies = session.Query<WorkOrderLifecyclePolicy>();
            var policy = policies.FirstOrDefault(p => typeName != null && string.Equals(p.WorkOrderType, typeName, StringComparison.OrdinalIgnoreCase))
                         ?? policies.FirstOrDefault(p => string.IsNullOrEmpty(p.WorkOrderType));
            workOrder.WorkOrderLifecyclePolicyName = policy == null ? null : policy.Name;
            if (policy != null && workOrder.Status == null)
            {
                workOrder.Status = session.Get<WorkOrderStatus>(policy.EnteredStatusId);
            }
        }

        /// <summary>
        /// Runs the skill routing policy of the work order's type: proposes its technician, and
        /// gives the work to that technician at once when the policy says so and no one has it.
        /// </summary>
        public void ExecuteSkillRoutingPolicy(DBSession session, WorkOrder workOrder)
        {
            var typeName = workOrder.Type == null ? null : workOrder.Type.Name;
            var policy = typeName == null ? null : session.Query<SkillRoutingPolicy>().FirstOrDefault(p => string.Equals(p.WorkOrderType, typeName, StringComparison.OrdinalIgnoreCase));
            if (policy == null)
            {
                workOrder.SkillRoutingPolicyName = null;
                workOrder.SkillRoutingTechnician = null;
                workOrder.CanSkillRoutingAutoApply = false;
                return;
            }
            workOrder.SkillRoutingPolicyName = policy.Name;
            workOrder.SkillRoutingTechnician = new TechnicianInfo(policy.TechnicianName);
            workOrder.CanSkillRoutingAutoApply = policy.AutoApply;
            if (policy.AutoApply && workOrder.AssignedTechnician == null && !workOrder.IsClosed)
            {
                workOrder.ApplySkillRoutingTechnician();
            }
        }

        /// <summary>
        /// Names the policies that watch the work order: its lifecycle policy and its service
        /// level, joined by " / "; null when none does.
        /// </summary>
        public string GetEventPolicyAndSlaName(DBSession session, WorkOrder workOrder)
        {
            return BuildEventPolicyAndSlaName(workOrder);
        }

        internal static string BuildEventPolicyAndSlaName(WorkOrder workOrder)
        {
            var names = new[] { workOrder.WorkOrderLifecyclePolicyName, workOrder.SLAName }.Where(n => !string.IsNullOrEmpty(n)).ToArray();
            return names.Length == 0 ? null : string.Join(" / ", names);
        }

        #endregion

        #region Field change rules

        /// <summary>
        /// A technician named takes the work now, under the name the technician list has; no
        /// technician clears the assigned date.
        /// </summary>
        public void HandleAssignedTechnicianChanged(DBSession session, WorkOrder workOrder)
        {
            if (workOrder.AssignedTechnician == null)
            {
                workOrder.AssignedDate = null;
                return;
            }
            var technician = session.Query<Technician>().FirstOrDefault(t => string.Equals(t.Name, workOrder.AssignedTechnician.Name, StringComparison.OrdinalIgnoreCase));
            if (technician != null)
            {
                workOrder.AssignedTechnician = technician.ToTechnicianInfo();
            }
            workOrder.AssignedDate = DateTime.Now;
        }

        /// <summary>
        /// The charge follows the hours at the line's rate.
        /// </summary>
        public void HandleHoursChange(DBSession session, WorkOrder workOrder)
        {
            UpdateCharge(workOrder.Invoice.LineItems[0]);
        }

        private static void UpdateCharge(InvoiceLineItem line)
        {
            if (line.Hours.HasValue && line.Rate.HasValue)
            {
                line.Charge = Math.Round(line.Hours.Value * line.Rate.Value, 2);
            }
        }

        /// <summary>
        /// A requestor chosen from the user list brings the user's phone, location, department,
        /// department number and rate; the charge follows the rate.
        /// </summary>
        public void HandleWorkOrderRequestorChanged(DBSession session, WorkOrder workOrder)
        {
            var user = workOrder.Requestor.User;
            var line = workOrder.Invoice.LineItems[0];
            if (user == null)
            {
                workOrder.Requestor.Phone.Number = null;
                return;
            }
            workOrder.Requestor.Name = user.FullName;
            workOrder.Requestor.Phone.Number = user.Phone == null ? null : user.Phone.Number;
            line.Location = user.Location;
            line.Department = user.Department;
            line.DepartmentNumber = user.DepartmentNumber;
            line.Rate = user.Rate;
            UpdateCharge(line);
        }

        /// <summary>
        /// An asset fills the location, department and department number the work order has
        /// none of.
        /// </summary>
        public void HandleWorkOrderAssetChanged(DBSession session, WorkOrder workOrder)
        {
            if (!workOrder.AssetId.HasValue)
            {
                return;
            }
            var asset = session.Get<Asset>(workOrder.AssetId.Value);
            if (asset == null)
            {
                throw new ObjectNotFoundException("Asset", workOrder.AssetId.Value);
            }
            var line = workOrder.Invoice.LineItems[0];
            line.Location = line.Location ?? asset.Location;
            line.Department = line.Department ?? asset.Department;
            line.DepartmentNumber = line.DepartmentNumber ?? asset.DepartmentNumber;
        }

        /// <summary>
        /// The priority is taken under its listed name; its service level names the work order's
        /// SLA and sets when the work is due, counted from when it was entered.
        /// </summary>
        public void HandlePriorityChanged(DBSession session, WorkOrder workOrder)
        {
            var priority = workOrder.Priority == null ? null : session.Query<Priority>().FirstOrDefault(p => string.Equals(p.Name, workOrder.Priority.Name, StringComparison.OrdinalIgnoreCase));
            if (priority == null)
            {
                workOrder.SLAName = null;
                workOrder.PolicyDueDate = null;
                return;
            }
            workOrder.Priority = new PriorityInfo(priority.Name);
            workOrder.SLAName = priority.SlaName;
            workOrder.PolicyDueDate = priority.DueInHours.HasValue ? (workOrder.CreatedDate ?? DateTime.Now).AddHours(priority.DueInHours.Value) : (DateTime?)null;
            if (priority.DueInHours.HasValue)
            {
                workOrder.ExpectedCompletionDate = workOrder.PolicyDueDate;
            }
        }

        /// <summary>
        /// The type is taken under its listed name; a subtype or category that is not under it
        /// is cleared, and the type's skill routing and lifecycle policies run.
        /// </summary>
        public void HandleTypeChanged(DBSession session, WorkOrder workOrder)
        {
            NormalizeTypes(session, workOrder);
            ExecuteSkillRoutingPolicy(session, workOrder);
            ExecuteWorkOrderLifecyclePolicy(session, workOrder);
        }

        public void HandleSubTypeChanged(DBSession session, WorkOrder workOrder)
        {
            NormalizeTypes(session, workOrder);
        }

        public void HandleCategoryChanged(DBSession session, WorkOrder workOrder)
        {
            NormalizeTypes(session, workOrder);
        }

        private static void NormalizeTypes(DBSession session, WorkOrder workOrder)
        {
            var types = session.Query<WorkOrderType>();
            var type = workOrder.Type == null ? null : types.FirstOrDefault(t => t.ParentId == null && string.Equals(t.Name, workOrder.Type.Name, StringComparison.OrdinalIgnoreCase));
            var subType = type == null || workOrder.SubType == null ? null : types.FirstOrDefault(t => t.ParentId == type.Id && string.Equals(t.Name, workOrder.SubType.Name, StringComparison.OrdinalIgnoreCase));
            var category = subType == null || workOrder.Category == null ? null : types.FirstOrDefault(t => t.ParentId == subType.Id && string.Equals(t.Name, workOrder.Category.Name, StringComparison.OrdinalIgnoreCase));
            workOrder.Type = type == null ? null : new WorkOrderTypeInfo(type.Name);
            workOrder.SubType = subType == null ? null : new WorkOrderTypeInfo(subType.Name);
            workOrder.Category = category == null ? null : new WorkOrderTypeInfo(category.Name);
        }

        /// <summary>
        /// The location is taken under its listed name; an unknown one is cleared.
        /// </summary>
        public void HandleLocationChanged(DBSession session, WorkOrder workOrder)
        {
            var line = workOrder.Invoice.LineItems[0];
            var location = line.Location == null ? null : session.Query<Location>().FirstOrDefault(l => string.Equals(l.Name, line.Location.Name, StringComparison.OrdinalIgnoreCase));
            line.Location = location == null ? null : location.ToLocationInfo();
        }

        /// <summary>
        /// The department is taken under its listed name and brings its department number.
        /// </summary>
        public void HandleWorkOrderDepartmentChanged(DBSession session, WorkOrder workOrder, DepartmentInfo department, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            var line = workOrder.Invoice.LineItems[0];
            var match = department == null ? null : departments.FirstOrDefault(d => string.Equals(d.Name, department.Name, StringComparison.OrdinalIgnoreCase));
            line.Department = match;
            if (match != null)
            {
                var number = departmentNumbers.FirstOrDefault(n => string.Equals(n.DepartmentName, match.Name, StringComparison.OrdinalIgnoreCase));
                if (number != null)
                {
                    line.DepartmentNumber = number;
                }
            }
        }

        /// <summary>
        /// The department number is taken as listed and brings its department.
        /// </summary>
        public void HandleWorkOrderDepartmentNumberChanged(DBSession session, WorkOrder workOrder, DepartmentNumberInfo departmentNumber, DepartmentInfoCollection departments, DepartmentNumberInfoCollection departmentNumbers)
        {
            var line = workOrder.Invoice.LineItems[0];
            var match = departmentNumber == null ? null : departmentNumbers.FirstOrDefault(n => string.Equals(n.Number, departmentNumber.Number, StringComparison.OrdinalIgnoreCase));
            line.DepartmentNumber = match;
            if (match != null && !string.IsNullOrEmpty(match.DepartmentName))
            {
                line.Department = departments.FirstOrDefault(d => string.Equals(d.Name, match.DepartmentName, StringComparison.OrdinalIgnoreCase)) ?? line.Department;
            }
        }

        /// <summary>
        /// A due date set by hand stands in for the service level's: the policy due date follows
        /// it.
        /// </summary>
        public void HandleExpectedCompletionDateChanged(DBSession session, WorkOrder workOrder)
        {
            if (workOrder.ExpectedCompletionDate.HasValue)
            {
                workOrder.PolicyDueDate = workOrder.ExpectedCompletionDate;
            }
        }

        /// <summary>
        /// An assignment is billed at its incident's rate unless it has one; the charge follows.
        /// </summary>
        public void HandleAssignmentBillingChanged(DBSession session, WorkOrder workOrder)
        {
            var line = workOrder.Invoice.LineItems[0];
            var assignment = workOrder as Assignment;
            if (assignment != null && !line.Rate.HasValue)
            {
                var parent = session.Get<WorkOrder>(assignment.ParentIncidentId);
                if (parent != null)
                {
                    line.Rate = parent.Invoice.LineItems[0].Rate;
                }
            }
            UpdateCharge(line);
        }

        #endregion

        #region Preview, notes, asset and audit trail

        /// <summary>
        /// Gets the preview of the work order as an HTML fragment: its fields and its notes,
        /// newest first.
        /// </summary>
        public string GetWorkOrderPreview(DBSession session, int id)
        {
            var workOrder = GetWorkOrder(session, id);
            var line = workOrder.Invoice.LineItems[0];
            var html = new StringBuilder();
            html.Append("<div class=\"preview workorder\">");
            html.AppendFormat("<h2>{0} #{1} {2}</h2>", workOrder is Assignment ? "Assignment" : "Incident", workOrder.Id, Encode(workOrder.Summary));
            html.Append("<table>");
            Row(html, "Status", workOrder.Status == null ? null : workOrder.Status.Name);
            Row(html, "Priority", workOrder.Priority == null ? null : workOrder.Priority.Name);
            Row(html, "Type", string.Join(" / ", new[] { workOrder.Type, workOrder.SubType, workOrder.Category }.Where(t => t != null).Select(t => t.Name)));
            Row(html, "Requestor", workOrder.Requestor.FullName);
            Row(html, "Phone", workOrder.Requestor.Phone == null ? null : workOrder.Requestor.Phone.Number);
            Row(html, "Technician", workOrder.AssignedTechnician == null ? null : workOrder.AssignedTechnician.Name);
            Row(html, "Location", line.Location == null ? null : line.Location.Name);
            Row(html, "Department", line.Department == null ? null : line.Department.Name);
            Row(html, "Created", workOrder.CreatedDate.HasValue ? workOrder.CreatedDate.Value.ToString("g") : null);
            Row(html, "Due", workOrder.ExpectedCompletionDate.HasValue ? workOrder.ExpectedCompletionDate.Value.ToString("g") : null);
            html.Append("</table>");
            foreach (var note in workOrder.AllNotes().Where(n => !n.IsPrivate).OrderByDescending(n => n.CreatedDate))
            {
                html.AppendFormat("<div class=\"note\"><p class=\"header\">{0}, {1}</p><p>{2}</p></div>", Encode(note.CreatedBy), note.CreatedDate.ToString("g"), Encode(note.Text).Replace("\n", "<br />"));
            }
            html.Append("</div>");
            return html.ToString();
        }

        private static void Row(StringBuilder html, string label, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>", label, Encode(value));
            }
        }

        private static string Encode(string text)
        {
            return HttpUtility.HtmlEncode(text ?? string.Empty);
        }

        /// <summary>
        /// Gets the newest note of the work order that is not a message, or null.
        /// </summary>
        public WorkOrderNoteInfo FindLastWorkOrderNote(DBSession session, int id)
        {
            var note = GetWorkOrder(session, id).AllNotes()
                .Where(n => n.WorkOrderNoteType != WorkOrderNoteType.EmailMessageNote)
                .OrderByDescending(n => n.CreatedDate)
                .FirstOrDefault();
            return note == null ? null : new WorkOrderNoteInfo { Text = note.Text, WorkOrderNoteType = note.WorkOrderNoteType, CreatedDate = note.CreatedDate, CreatedBy = note.CreatedBy };
        }

        /// <summary>
        /// Gets what a work order shows of the asset; an unknown asset throws
        /// ObjectNotFoundException.
        /// </summary>
        public WorkOrderAssetInfo GetWorkOrderAssetInfo(DBSession session, int assetId)
        {
            var asset = session.Get<Asset>(assetId);
            if (asset == null)
            {
                throw new ObjectNotFoundException("Asset", assetId);
            }
            var texts = asset.UserDefinedFields[UserDefinedFieldType.Text];
            return new WorkOrderAssetInfo
            {
                Id = asset.Id,
                Name = asset.Name,
                Identifier = asset.Identifier,
                LocalizedAssetTypeName = asset.Type == null ? null : asset.Type.LocalizedName ?? asset.Type.Name,
                Location = asset.Location,
                Department = asset.Department,
                DepartmentNumber = asset.DepartmentNumber,
                Custom1 = texts.Count > 0 ? texts[0].Value as string : null,
                Custom2 = texts.Count > 1 ? texts[1].Value as string : null,
                Graphic = asset.FileAttachments.Count > 0 ? asset.FileAttachments[0].Name : null,
            };
        }

        /// <summary>
        /// Gets the recorded changes of the work order, oldest first.
        /// </summary>
        public AutoLogEntryCollection GetAllWorkOrderAutoLogEntries(DBSession session, int id)
        {
            return new AutoLogEntryCollection(session.Query<AutoLogEntry>()
                .Where(e => e.PkValue == id && e.Identifier != null && e.Identifier.PkTableName == WorkOrderTableName)
                .OrderBy(e => e.Id));
        }

        #endregion

        #region Messages

        /// <summary>
        /// Gets the template hand-sent messages to the recipient are built from.
        /// </summary>
        public MessageNotificationTemplate GetManualNotificationTemplate(DBSession session, RecipientType recipientType)
        {
            return GetManualNotificationTemplate(session, recipientType, false);
        }

        public MessageNotificationTemplate GetManualNotificationTemplate(DBSession session, RecipientType recipientType, bool isTextMessage)
        {
            var templates = session.Query<MessageNotificationTemplate>().Where(t => t.RecipientType == recipientType).ToList();
            var template = templates.FirstOrDefault(t => t.IsTextMessage == isTextMessage) ?? templates.FirstOrDefault();
            if (template == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.MessageTemplateNotFound, recipientType);
            }
            return template;
        }

        /// <summary>
        /// Builds the message a note sends: the template's subject and body with the work order's
        /// fields filled in and the note's text as %NOTE%, to the note's addresses.
        /// </summary>
        public Message BuildManualNotificationMessageFromTemplate(DBSession session, WorkOrder workOrder, WorkOrderNote note)
        {
            var template = GetManualNotificationTemplate(session, note.RecipientType, note.IsTextMessage);
            var message = new Message
            {
                Subject = FillTemplate(template.Subject, workOrder, note.Text),
                Body = FillTemplate(template.Body, workOrder, note.Text),
            };
            AddAddresses(message.ToAddresses, note.ToAddress);
            AddAddresses(message.CcAddresses, note.CcAddress);
            AddAddresses(message.BccAddresses, note.BccAddress);
            return message;
        }

        internal static void AddAddresses(List<string> addresses, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                addresses.AddRange(text.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()).Where(a => a.Length > 0));
            }
        }

        /// <summary>
        /// Replaces the %FIELD% names of a template with the work order's values.
        /// </summary>
        public static string FillTemplate(string template, WorkOrder workOrder, string noteText)
        {
            var line = workOrder.Invoice.LineItems[0];
            var values = new Dictionary<string, string>
            {
                { "%WOID%", workOrder.Id.ToString() },
                { "%SUMMARY%", workOrder.Summary },
                { "%STATUS%", workOrder.Status == null ? null : workOrder.Status.Name },
                { "%PRIORITY%", workOrder.Priority == null ? null : workOrder.Priority.Name },
                { "%REQUESTOR%", workOrder.Requestor.FullName },
                { "%TECHNICIAN%", workOrder.AssignedTechnician == null ? null : workOrder.AssignedTechnician.Name },
                { "%LOCATION%", line.Location == null ? null : line.Location.Name },
                { "%DUEDATE%", workOrder.ExpectedCompletionDate.HasValue ? workOrder.ExpectedCompletionDate.Value.ToString("g") : null },
                { "%NOTE%", noteText },
            };
            var text = template ?? string.Empty;
            foreach (var value in values)
            {
                text = text.Replace(value.Key, value.Value ?? string.Empty);
            }
            return text;
        }

        #endregion

        public void Dispose()
        {
        }
    }
}
