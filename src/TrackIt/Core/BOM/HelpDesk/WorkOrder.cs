using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.FileAttachment;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A request for work: what is asked, by whom, and its progress. Incidents and their
    /// assignments are both work orders and share one numbering.
    /// </summary>
    [Serializable]
    public abstract class WorkOrder : LockableBOMObject
    {
        protected WorkOrder()
        {
            Requestor = new Requestor();
            Invoice = new Invoice();
            UserDefinedFields = new UserDefinedFieldCollection(
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Text, 6),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Date, 4),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Numeric, 1),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Int, 1),
                new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Lookup, 8));
            Attachments = new AttachmentCollection();
            IssueDescriptionAndTechnicianNotes = new WorkOrderNoteCollection();
            ResolutionNotes = new ResolutionWorkOrderNoteCollection();
            EmailMessageNotes = new EmailMessageWorkOrderNoteCollection();
        }

        /// <summary>
        /// Gets the work order number shown to people; it is the id once the work order is stored.
        /// </summary>
        public int? Identifier
        {
            get { return Id > 0 ? (int?)Id : null; }
        }

        public string Summary { get; set; }

        public TechnicianInfo AssignedTechnician { get; set; }

        public WorkOrderStatus Status { get; set; }

        public PriorityInfo Priority { get; set; }

        public WorkOrderTypeInfo Type { get; set; }

        public WorkOrderTypeInfo SubType { get; set; }

        public WorkOrderTypeInfo Category { get; set; }

        public Requestor Requestor { get; set; }

        public int? AssetId { get; set; }

        public DateTime? CreatedDate { get; set; }

        public DateTime? AssignedDate { get; set; }

        public DateTime? RequestorEnteredDate { get; set; }

        public DateTime? EnteredCompletionDate { get; set; }

        public DateTime? ExpectedCompletionDate { get; set; }

        /// <summary>
        /// Gets or sets when the work is due by the priority's service level.
        /// </summary>
        public DateTime? PolicyDueDate { get; set; }

        public Invoice Invoice { get; set; }

        public string SkillRoutingPolicyName { get; set; }

        public TechnicianInfo SkillRoutingTechnician { get; set; }

        public bool CanSkillRoutingAutoApply { get; set; }

        public string SLAName { get; set; }

        public string WorkOrderLifecyclePolicyName { get; set; }

        public string NotificationCcAddress { get; set; }

        public string NotificationBccAddress { get; set; }

        public TechnicianInfo LastModifiedBy { get; set; }

        public DateTime? LastModifiedDate { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; set; }

        public AttachmentCollection Attachments { get; set; }

        public WorkOrderNoteCollection IssueDescriptionAndTechnicianNotes { get; set; }

        public ResolutionWorkOrderNoteCollection ResolutionNotes { get; set; }

        public EmailMessageWorkOrderNoteCollection EmailMessageNotes { get; set; }

        [JsonIgnore]
        public abstract WorkOrderClassification WorkOrderClassification { get; }

        [JsonIgnore]
        public bool IsClosed
        {
            get { return Status != null && Status.SystemStatus == WorkOrderSystemStatus.Closed; }
        }

        [JsonIgnore]
        public bool IsWorkOrderNewAndUnsaved
        {
            get { return Id <= 0; }
        }

        /// <summary>
        /// Gives the work to the technician that skill routing proposed, when it proposed one.
        /// </summary>
        public void ApplySkillRoutingTechnician()
        {
            if (SkillRoutingTechnician != null)
            {
                AssignedTechnician = new TechnicianInfo(SkillRoutingTechnician.Id, SkillRoutingTechnician.Login, SkillRoutingTechnician.Name);
                AssignedDate = DateTime.Now;
            }
        }

        /// <summary>
        /// Gets every note of the work order (descriptions, technician notes, resolutions and
        /// messages) in a new list.
        /// </summary>
        public WorkOrderNoteCollection CloneWorkOrderNotes()
        {
            return new WorkOrderNoteCollection(AllNotes());
        }

        /// <summary>
        /// Gets every note of the work order.
        /// </summary>
        public IEnumerable<WorkOrderNote> AllNotes()
        {
            return IssueDescriptionAndTechnicianNotes.Cast<WorkOrderNote>()
                .Concat(ResolutionNotes.Cast<WorkOrderNote>())
                .Concat(EmailMessageNotes.Cast<WorkOrderNote>());
        }
    }
}
