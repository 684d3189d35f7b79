/*
 * Builds unsent messages asking the reviewers of a request for change for their decision. Both
 * public methods start from BuildMessage, which reads the request's work order through the session
 * to fill the subject and body. They then add To addresses: one decision's reviewer, or the
 * reviewer of each decision. A reviewer who is null or has no e-mail address is skipped, so a
 * message can come back with no recipient.
 */
using System.Linq;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// Builds the hand-sent messages to the reviewers of a request for change.
    /// </summary>
    public static class ChangeManagementNotifier
    {
        /// <summary>
        /// Builds the message to one reviewer about the decision asked of them.
        /// </summary>
        public static Message BuildReviewerManualEmailMessage(DBSession session, Decision decision)
        {
            var message = BuildMessage(session, decision.RequestForChange);
            string address;
            if (decision.DecisionReviewer != null && decision.DecisionReviewer.TryGetEmailAddress(out address))
            {
                message.ToAddresses.Add(address);
            }
            return message;
        }

        /// <summary>
        /// Builds the message to every reviewer of the request for change.
        /// </summary>
        public static Message BuildReviewersManualEmailMessage(DBSession session, RequestForChange requestForChange)
        {
            var message = BuildMessage(session, requestForChange);
            // Addresses are added once per decision, in list order, with no check for repeats, so
            // a reviewer on two decisions is listed twice.
            foreach (var decision in requestForChange.Decisions)
            {
                string address;
                if (decision.DecisionReviewer != null && decision.DecisionReviewer.TryGetEmailAddress(out address))
                {
                    message.ToAddresses.Add(address);
                }
            }
            return message;
        }

        private static Message BuildMessage(DBSession session, RequestForChange requestForChange)
        {
            // A null request, or a work order the session does not find, gives an empty summary,
            // and a null request also puts 0 for its numbers; for request 12 on a work order
            // summarised Printer jam, the subject reads Request for change #12: Printer jam.
            var workOrder = requestForChange == null ? null : session.Get<WorkOrder>(requestForChange.WorkOrderId);
            var summary = workOrder == null ? string.Empty : workOrder.Summary;
            return new Message
            {
                Subject = string.Format("Request for change #{0}: {1}", requestForChange == null ? 0 : requestForChange.Id, summary),
                Body = string.Format("Work order #{0} ({1}) waits for your decision under the policy {2}.",
                    requestForChange == null ? 0 : requestForChange.WorkOrderId, summary, requestForChange == null ? string.Empty : requestForChange.PolicyName),
            };
        }
    }
}
