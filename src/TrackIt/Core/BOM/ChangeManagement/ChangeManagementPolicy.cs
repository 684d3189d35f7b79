using System;
using System.Collections.Generic;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A rule that puts work orders of a type under change control.
    /// </summary>
    [Serializable]
    public class ChangeManagementPolicy : IBOMObject
    {
        public ChangeManagementPolicy()
        {
            Approvers = new List<UserInfo>();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string WorkOrderType { get; set; }

        /// <summary>
        /// Gets or sets how the approvers' decisions make the final one.
        /// </summary>
        public ApprovalWorkflowType ApprovalWorkflow { get; set; }

        /// <summary>
        /// Gets or sets the number of days the approvers have to decide.
        /// </summary>
        public int DaysToDecide { get; set; }

        /// <summary>
        /// Gets or sets the users asked to decide on a request for change under the policy.
        /// </summary>
        public List<UserInfo> Approvers { get; set; }
    }
}
