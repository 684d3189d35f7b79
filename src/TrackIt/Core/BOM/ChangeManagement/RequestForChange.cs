/*
 * Holds a work order's request for change and the reviewers' decisions. After deserialization each
 * decision gets a link back to this request, because Decision skips that link when it is written
 * as JSON.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A work order's request for approval of a change, with the reviewers' decisions.
    /// </summary>
    [Serializable]
    public class RequestForChange : IBOMObject
    {
        public RequestForChange()
        {
            // Starts with an empty list so decisions can be added at once.
            Decisions = new DecisionCollection();
        }

        public int Id { get; set; }

        public int WorkOrderId { get; set; }

        public string PolicyName { get; set; }

        public RequestForChangeStatusType Status { get; set; }

        public ApprovalWorkflowType ApprovalWorkflow { get; set; }

        public DateTime? DueDate { get; set; }

        public DateTime? FinalDecisionDate { get; set; }

        public int RequiredNumberOfApprovals { get; set; }

        public DecisionCollection Decisions { get; set; }

        public bool IsDecided
        {
            // Any status other than Pending counts as decided, so both Approved and Rejected give
            // true.
            get { return Status != RequestForChangeStatusType.Pending; }
        }

        public string LocalizedStatus
        {
            // Gives the enum member's name, such as "Approved", not translated text.
            get { return Status.ToString(); }
        }

        public string LocalizedApprovalWorkflow
        {
            get { return ApprovalWorkflow.ToString(); }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // Decisions may be null after deserialization, so an empty sequence is used in its
            // place.
            foreach (var decision in Decisions ?? Enumerable.Empty<Decision>())
            {
                decision.RequestForChange = this;
            }
        }
    }
}
