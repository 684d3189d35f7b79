using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Web;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// The change management business service: which work orders are under change control, the
    /// policies that put them there, and the requests for change with their decisions.
    /// </summary>
    public class ChangeManagement : IDisposable
    {
        public ChangeManagement(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        /// <summary>
        /// The category of the notes that answer an approver's request for information.
        /// </summary>
        public const string InformationResponseCategory = "Information response";

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Tells whether the work order has a request for change.
        /// </summary>
        public bool IsChangeControlled(DBSession session, int workOrderId)
        {
            RequestForChange requestForChange;
            return IsChangeControlled(session, workOrderId, out requestForChange);
        }

        /// <summary>
        /// Tells whether the work order has a request for change, and gives it.
        /// </summary>
        public bool IsChangeControlled(DBSession session, int workOrderId, out RequestForChange requestForChange)
        {
            requestForChange = workOrderId <= 0 ? null : session.Query<RequestForChange>().FirstOrDefault(r => r.WorkOrderId == workOrderId);
            return requestForChange != null;
        }

        /// <summary>
        /// Tells whether the work order's request for change still waits for its decisions.
        /// </summary>
        public bool HasPendingRequestForChange(DBSession session, int workOrderId)
        {
            RequestForChange requestForChange;
            return IsChangeControlled(session, workOrderId, out requestForChange) && requestForChange.Status == RequestForChangeStatusType.Pending;
        }

        /// <summary>
        /// Gets the policy that puts work orders of the work order's type under change control.
        /// </summary>
        public bool TryGetPolicy(DBSession session, WorkOrder workOrder, out ChangeManagementPolicy policy)
        {
            var typeName = workOrder.Type == null ? null : workOrder.Type.Name;
            policy = typeName == null ? null : session.Query<ChangeManagementPolicy>().FirstOrDefault(p => string.Equals(p.WorkOrderType, typeName, StringComparison.OrdinalIgnoreCase));
            return policy != null;
        }

        public ChangeManagementPolicy GetChangeManagementPolicy(DBSession session, int? id)
        {
            return id.HasValue ? session.Get<ChangeManagementPolicy>(id.Value) : null;
        }

        public RequestForChange GetRequestForChange(DBSession session, int id)
        {
            var requestForChange = session.Get<RequestForChange>(id);
            if (requestForChange == null)
            {
                throw new ObjectNotFoundException("RequestForChange", id);
            }
            return requestForChange;
        }

        /// <summary>
        /// Gets the decision with the id, from the request for change it belongs to.
        /// </summary>
        public Decision GetDecision(DBSession session, int id)
        {
            var decision = session.Query<RequestForChange>().SelectMany(r => r.Decisions).FirstOrDefault(d => d.Id == id);
            if (decision == null)
            {
                throw new ObjectNotFoundException("Decision", id);
            }
            return decision;
        }

        /// <summary>
        /// Gets the request for change as an HTML page: its work order, policy, state and each
        /// approver's decision with its notes.
        /// </summary>
        public string GetRequestForChangePreview(DBSession session, int id)
        {
            var requestForChange = GetRequestForChange(session, id);
            var workOrder = session.Get<WorkOrder>(requestForChange.WorkOrderId);
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\" /></head><body class=\"rfc-preview\">");
            html.AppendFormat("<h1>Request for change {0}</h1>", requestForChange.Id);
            html.Append("<table>");
            AppendRow(html, "Work order", string.Format("{0} {1}", requestForChange.WorkOrderId, workOrder == null ? string.Empty : workOrder.Summary));
            AppendRow(html, "Policy", requestForChange.PolicyName);
            AppendRow(html, "Status", requestForChange.LocalizedStatus);
            AppendRow(html, "Approval", requestForChange.LocalizedApprovalWorkflow);
            AppendRow(html, "Approvals required", requestForChange.RequiredNumberOfApprovals.ToString(CultureInfo.InvariantCulture));
            AppendRow(html, "Due", requestForChange.DueDate.HasValue ? requestForChange.DueDate.Value.ToString("d", CultureInfo.CurrentCulture) : string.Empty);
            AppendRow(html, "Decided", requestForChange.FinalDecisionDate.HasValue ? requestForChange.FinalDecisionDate.Value.ToString("g", CultureInfo.CurrentCulture) : string.Empty);
            html.Append("</table><h2>Decisions</h2>");
            foreach (var decision in requestForChange.Decisions)
            {
                html.AppendFormat("<div class=\"decision\"><h3>{0}: {1}</h3>", Encode(decision.DecisionReviewerFullName), Encode(decision.LocalizedStatus));
                foreach (var note in decision.Notes)
                {
                    html.AppendFormat("<p class=\"note\">{0:g} {1} ({2}): {3}</p>", note.CreatedDate, Encode(note.CreatedBy), Encode(note.LocalizedCategory), Encode(note.Text));
                }
                html.Append("</div>");
            }
            html.Append("</body></html>");
            return html.ToString();
        }

        /// <summary>
        /// Gets the policy as an HTML fragment: name, work order type, workflow, time to decide
        /// and approvers. No policy throws.
        /// </summary>
        public string GetChangeManagementPolicyPreview(ChangeManagementPolicy policy)
        {
            if (policy == null)
            {
                throw new ArgumentNullException("policy", "The change management policy does not exist.");
            }
            var html = new StringBuilder();
            html.AppendFormat("<div class=\"cm-policy\"><h1>{0}</h1><table>", Encode(policy.Name));
            AppendRow(html, "Work order type", policy.WorkOrderType);
            AppendRow(html, "Approval", policy.ApprovalWorkflow.ToString());
            AppendRow(html, "Days to decide", policy.DaysToDecide.ToString(CultureInfo.InvariantCulture));
            AppendRow(html, "Approvers", string.Join(", ", policy.Approvers.Select(a => a.FullName)));
            html.Append("</table></div>");
            return html.ToString();
        }

        /// <summary>
        /// Adds the technician's answer to the decision's request for information, as a note of
        /// the decision.
        /// </summary>
        public void RespondToInformationRequest(DBSession session, int decisionId, string technicianName, string noteText)
        {
            var decision = GetDecision(session, decisionId);
            decision.Notes.Add(new DecisionNote
            {
                LocalizedCategory = InformationResponseCategory,
                CreatedDate = DateTime.Now,
                CreatedBy = technicianName,
                Text = noteText,
            });
        }

        /// <summary>
        /// Gives a pending decision to another reviewer. Only technicians granted the operation
        /// may; a decision already made is refused.
        /// </summary>
        public void ReassignDecisionReviewer(DBSession session, int decisionId, User reviewer)
        {
            using (var security = SecurityFactory.GetInstance())
            {
                if (!security.IsAuthorized(Credentials, ChangeManagementSecurableOperations.ReassignDecisionReviewer, SecurableOperationPermission.Execute))
                {
                    throw new AuthorizationException();
                }
            }
            var decision = GetDecision(session, decisionId);
            if (decision.IsDecided)
            {
                throw new InvalidOperationException(string.Format("Decision {0} is already made.", decisionId));
            }
            decision.DecisionReviewer = reviewer;
        }

        private static void AppendRow(StringBuilder html, string label, string value)
        {
            html.AppendFormat("<tr><th>{0}</th><td>{1}</td></tr>", Encode(label), Encode(value));
        }

        private static string Encode(string value)
        {
            return HttpUtility.HtmlEncode(value ?? string.Empty);
        }

        public void Dispose()
        {
        }
    }
}
