/*
 * Flattens a work order into the strings, numbers and dates its change rules and policies act on,
 * so values can be compared without holding the work order's objects. Each related object is
 * reduced to its name, number or id, and a missing one gives null, except for the email address
 * and status noted below. The constructor reads the work order once and sets
 * EventPolicyAndSlaName. A caller then calls BeginEdit, lets the rules run, re-reads with
 * SetPropertiesFromWorkOrder and asks GetModifiedValues for the differences.
 */
using System;
using System.Collections.Generic;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Core.BOM.HelpDesk;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The work order fields that the change rules and policies may fill, under the names the
    /// work order page uses. BeginEdit takes a snapshot; after SetPropertiesFromWorkOrder the
    /// fields that differ from it are the ones the rules changed.
    /// </summary>
    public class WorkOrderPolicyFields : IModifiedValuesSource
    {
        /// <summary>
        /// Built over this object, so BeginEdit, EndEdit and GetModifiedValues all work on these
        /// properties rather than on the work order itself.
        /// </summary>
        private readonly WrapperClassEditableObjectHelper _editHelper;

        public WorkOrderPolicyFields(WorkOrder workOrder)
        {
            _editHelper = new WrapperClassEditableObjectHelper(this);
            SetPropertiesFromWorkOrder(workOrder);
            // Set only here: a later SetPropertiesFromWorkOrder leaves it as it is, so it does not
            // show up as changed by the rules.
            EventPolicyAndSlaName = HelpDesk.BuildEventPolicyAndSlaName(workOrder);
        }

        public string AssignedTechnician { get; private set; }

        public DateTime? AssignedDate { get; private set; }

        public string Priority { get; private set; }

        public string Type { get; private set; }

        public string SubType { get; private set; }

        public string Category { get; private set; }

        public string Location { get; private set; }

        public string Department { get; private set; }

        public string DepartmentNumber { get; private set; }

        public double? Hours { get; private set; }

        public double? Charge { get; private set; }

        public double? Rate { get; private set; }

        public int? RequestorUserId { get; private set; }

        public string RequestorName { get; private set; }

        public string RequestorPhoneNumber { get; private set; }

        public string RequestorEmailAddress { get; private set; }

        public DateTime? ExpectedCompletionDate { get; private set; }

        public DateTime? PolicyDueDate { get; private set; }

        public string SLAName { get; private set; }

        public string SkillRoutingPolicyName { get; private set; }

        public string SkillRoutingTechnician { get; private set; }

        public bool CanSkillRoutingAutoApply { get; private set; }

        public string WorkOrderLifecyclePolicyName { get; private set; }

        public int StatusId { get; private set; }

        /// <summary>
        /// The only property with a public setter, so callers may replace it between snapshots.
        /// </summary>
        public string EventPolicyAndSlaName { get; set; }

        public void BeginEdit()
        {
            _editHelper.BeginEdit();
        }

        public void EndEdit()
        {
            _editHelper.EndEdit();
        }

        public Dictionary<string, object> GetModifiedValues()
        {
            return _editHelper.GetModifiedValues();
        }

        /// <summary>
        /// Reads the fields from the work order.
        /// </summary>
        public void SetPropertiesFromWorkOrder(WorkOrder workOrder)
        {
            // Assumes the invoice has at least one line item; location, department, department
            // number, hours, charge and rate come from the first line only.
            var line = workOrder.Invoice.LineItems[0];
            AssignedTechnician = workOrder.AssignedTechnician == null ? null : workOrder.AssignedTechnician.Name;
            AssignedDate = workOrder.AssignedDate;
            Priority = workOrder.Priority == null ? null : workOrder.Priority.Name;
            Type = workOrder.Type == null ? null : workOrder.Type.Name;
            SubType = workOrder.SubType == null ? null : workOrder.SubType.Name;
            Category = workOrder.Category == null ? null : workOrder.Category.Name;
            Location = line.Location == null ? null : line.Location.Name;
            Department = line.Department == null ? null : line.Department.Name;
            DepartmentNumber = line.DepartmentNumber == null ? null : line.DepartmentNumber.Number;
            Hours = line.Hours;
            Charge = line.Charge;
            Rate = line.Rate;
            // Assumes a requestor is present; a requestor without a user account gives a null id.
            RequestorUserId = workOrder.Requestor.User == null ? (int?)null : workOrder.Requestor.User.Id;
            RequestorName = workOrder.Requestor.FullName;
            RequestorPhoneNumber = workOrder.Requestor.Phone == null ? null : workOrder.Requestor.Phone.Number;
            string emailAddress;
            // A missing address becomes an empty string, not null, so re-reading the same work
            // order gives the same value.
            RequestorEmailAddress = workOrder.Requestor.TryGetEmailAddress(out emailAddress) ? emailAddress : string.Empty;
            ExpectedCompletionDate = workOrder.ExpectedCompletionDate;
            PolicyDueDate = workOrder.PolicyDueDate;
            SLAName = workOrder.SLAName;
            SkillRoutingPolicyName = workOrder.SkillRoutingPolicyName;
            SkillRoutingTechnician = workOrder.SkillRoutingTechnician == null ? null : workOrder.SkillRoutingTechnician.Name;
            CanSkillRoutingAutoApply = workOrder.CanSkillRoutingAutoApply;
            WorkOrderLifecyclePolicyName = workOrder.WorkOrderLifecyclePolicyName;
            // Zero stands for no status, since StatusId cannot hold null.
            StatusId = workOrder.Status == null ? 0 : workOrder.Status.Id;
        }
    }
}
