/*
 * Builds a web-facing snapshot of a help desk work order and writes edits from that snapshot back
 * onto the work order. The full constructor stamps the snapshot with a new Guid and an instance
 * id, then calls UpdateValuesAndPermissions. That method opens one database session, copies the
 * work order's values into this object through SetValuesFromWorkOrder and its lookup helpers,
 * closes the session, and only then computes the permission flags. Going the other way,
 * UpdateWorkOrder first resolves the requestor, then copies the editable properties onto a
 * WorkOrder. It rebuilds lookup references from their names and turns empty strings into null.
 */
using System;
using System.Collections.Generic;

using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Licensing;
using TrackIt.Core.Localization;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Business.Administration;
using TrackIt.Business.Cache;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Business.Inventory;
using TrackIt.Application.Web.TrackItWeb.Models.Common;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Application.Web.TrackItWeb.Models.HelpDesk
{
    public class WorkOrderDTO : BaseDTO
    {
        #region Fields

        /// <summary>
        /// Backing fields for the date properties hold values exactly as assigned. Each getter
        /// converts to local time on every read, so the raw value is never handed out directly.
        /// </summary>
        private DateTime? _createdDate;
        private DateTime? _assignedDate;
        private DateTime? _requestorEnteredDate;
        private DateTime? _enteredCompletionDate;
        private DateTime? _expectedCompletionDate;
        private DateTime? _policyDueDate;
        private DateTime? _udfDate1;
        private DateTime? _udfDate2;
        private DateTime? _udfDate3;
        private DateTime? _udfDate4;

        #endregion

        #region Constructors

        /// <summary>
        /// Parameterless constructor; it leaves every property at its default, including Guid and
        /// InstanceId.
        /// </summary>
        public WorkOrderDTO()
        {
        }

        /// <summary>
        /// Builds a populated snapshot in one step. The work order and credentials must be
        /// non-null, because both are dereferenced here or during population.
        /// </summary>
        public WorkOrderDTO(SecurityCredentials credentials,
            WorkOrder workOrder,
            WorkOrderPermission permissions,
            bool includeNotes,
            bool includeRfc)
        {
            Guid = Guid.NewGuid();
            // A work order that is new and unsaved has no database id yet, so the next id from
            // TemporaryIdGenerator is used for it instead of workOrder.Id.
            InstanceId = workOrder.IsWorkOrderNewAndUnsaved ? TemporaryIdGenerator.NextId : workOrder.Id;
            UpdateValuesAndPermissions(credentials, workOrder, permissions, includeNotes, includeRfc);
        }

        #endregion

        #region Properties

        public int? AssetId { get; set; }

        public string AssetName { get; set; }

        public string AssignedTechnician { get; set; }

        public string TechnicianEmailAddress { get; set; }

        public string TechnicianSmsEmailAddress { get; set; }

        /// <summary>
        /// Stays 160 when there is no technician, because that is the starting value passed by ref
        /// to TryGetTextMessageAddress.
        /// </summary>
        public int TechnicianSmsEmailMaxLength { get; set; }

        public string Category { get; set; }

        public DateTime? CreatedDate
        {
            // DateTime.ToLocalTime treats an Unspecified kind as UTC and returns a Local value
            // unchanged. Null passes straight through.
            get { return !_createdDate.HasValue ? _createdDate : _createdDate.Value.ToLocalTime(); }
            set { _createdDate = value; }
        }

        public DateTime? AssignedDate
        {
            get { return !_assignedDate.HasValue ? _assignedDate : _assignedDate.Value.ToLocalTime(); }
            set { _assignedDate = value; }
        }

        public DateTime? RequestorEnteredDate
        {
            get { return !_requestorEnteredDate.HasValue ? _requestorEnteredDate : _requestorEnteredDate.Value.ToLocalTime(); }
            set { _requestorEnteredDate = value; }
        }

        public DateTime? EnteredCompletionDate
        {
            get { return !_enteredCompletionDate.HasValue ? _enteredCompletionDate : _enteredCompletionDate.Value.ToLocalTime(); }
            set { _enteredCompletionDate = value; }
        }

        public DateTime? ExpectedCompletionDate
        {
            get { return !_expectedCompletionDate.HasValue ? _expectedCompletionDate : _expectedCompletionDate.Value.ToLocalTime(); }
            set { _expectedCompletionDate = value; }
        }

        public bool HasSkillRoutingExecuted { get; set; }

        public int Id { get; set; }

        /// <summary>
        /// Copied from workOrder.Identifier, and settable only from inside this class.
        /// </summary>
        public int? Identifier { get; private set; }

        public string Location { get; set; }

        public string Department { get; set; }

        public string DepartmentNumber { get; set; }

        public double? Hours { get; set; }

        public double? Charge { get; set; }

        public double? Rate { get; set; }

        public bool IsClosed { get; private set; }

        public DateTime? PolicyDueDate
        {
            get { return !_policyDueDate.HasValue ? _policyDueDate : _policyDueDate.Value.ToLocalTime(); }
            set { _policyDueDate = value; }
        }

        public string Priority { get; set; }

        public string RequestorName { get; set; }

        /// <summary>
        /// Holds -1 when the requestor has a name but no linked user; see SetValuesFromWorkOrder.
        /// </summary>
        public int? RequestorId { get; set; }

        public int? RequestorUserId { get; set; }

        public string RequestorPhoneNumber { get; set; }

        public string RequestorEmailAddress { get; set; }

        public string NotificationCcAddress { get; set; }

        public string NotificationBccAddress { get; set; }

        public string SkillRoutingPolicyName { get; private set; }

        public string SkillRoutingTechnician { get; private set; }

        public bool CanSkillRoutingAutoApply { get; private set; }

        public string SLAName { get; set; }

        public string StatusName { get; set; }

        public int StatusId { get; set; }

        public string SubType { get; set; }

        public string Summary { get; set; }

        public string Type { get; set; }

        public string WorkOrderLifecyclePolicyName { get; set; }

        public string EventPolicyAndSlaName { get; set; }

        public string UdfText1 { get; set; }

        public string UdfText2 { get; set; }

        public string UdfText3 { get; set; }

        public string UdfText4 { get; set; }

        public string UdfText5 { get; set; }

        public string UdfText6 { get; set; }

        public DateTime? UdfDate1
        {
            get { return !_udfDate1.HasValue ? _udfDate1 : _udfDate1.Value.ToLocalTime(); }
            set { _udfDate1 = value; }
        }

        public DateTime? UdfDate2
        {
            get { return !_udfDate2.HasValue ? _udfDate2 : _udfDate2.Value.ToLocalTime(); }
            set { _udfDate2 = value; }
        }

        public DateTime? UdfDate3
        {
            get { return !_udfDate3.HasValue ? _udfDate3 : _udfDate3.Value.ToLocalTime(); }
            set { _udfDate3 = value; }
        }

        public DateTime? UdfDate4
        {
            get { return !_udfDate4.HasValue ? _udfDate4 : _udfDate4.Value.ToLocalTime(); }
            set { _udfDate4 = value; }
        }

        public double? UdfNumeric { get; set; }

        public int? UdfInt { get; set; }

        public string UdfLookup1 { get; set; }

        public string UdfLookup2 { get; set; }

        public string UdfLookup3 { get; set; }

        public string UdfLookup4 { get; set; }

        public string UdfLookup5 { get; set; }

        public string UdfLookup6 { get; set; }

        public string UdfLookup7 { get; set; }

        public string UdfLookup8 { get; set; }

        public int AttachmentCount { get; private set; }

        public int AssignmentCount { get; private set; }

        public WorkOrderClassification WorkOrderClassification { get; private set; }

        public bool IsAssignment { get; set; }

        public bool IsIncident { get; set; }

        public bool IsIncidentTemplate { get; set; }

        public bool IsAssignmentTemplate { get; set; }

        public int? ParentIncidentId { get; set; }

        public bool WasLocked { get; private set; }

        public string LockedBy{ get; private set; }

        /// <summary>
        /// True when SetPermissions finds the work order not actionable for the current
        /// credentials.
        /// </summary>
        public bool IsReadOnly { get; set; }

        public bool PermitDelete { get; private set; }

        public bool PermitModify { get; private set; }

        public bool PermitView { get; private set; }

        /// <summary>
        /// Data Transfer Object global unique identifier (for session state).
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Instance Id of Business Object the Data Transfer Object was created from.
        /// </summary>
        public int InstanceId { get; set; }

        /// <summary>
        /// Null unless includeRfc was requested, the work order is saved, Change Management is
        /// licensed and the work order is change-controlled.
        /// </summary>
        public RequestForChangeDTO RequestForChange { get; private set; }

        /// <summary>
        /// Null when includeNotes is false. Otherwise it is a list that can be empty.
        /// </summary>
        public List<WorkOrderNoteDTO> Notes { get; private set; }

        public int? ChangeManagementPolicyId { get; set; }

        #endregion

        #region Update Methods

        /// <summary>
        /// Public so that an existing snapshot can be refreshed. Properties that are only assigned
        /// conditionally (Notes, RequestForChange, ParentIncidentId, AssignmentCount) keep their
        /// earlier values when their condition fails on a later call.
        /// </summary>
        public void UpdateValuesAndPermissions(SecurityCredentials credentials, WorkOrder workOrder,
            WorkOrderPermission permissions, bool includeNotes, bool includeRfc)
        {
            #region Populate DTO values from BOM

            var dbSession = DBSession.OpenNew(credentials);

            try
            {
                // The variable is replaced by the connected session that Connect returns, so both
                // the using disposal and the Close in finally act on that session. If Connect
                // throws, Close runs on the session that was opened but never connected.
                using (dbSession = dbSession.Connect())
                {
                    SetValuesFromWorkOrder(dbSession, workOrder, includeNotes, includeRfc);
                }
            }
            finally
            {
                dbSession.Close();
            }

            #endregion

            // Runs after the session is closed; permission checks use the credentials alone.
            SetPermissions(credentials, workOrder, permissions);
        }

        /// <summary>
        /// Copies all values in a fixed order, because several steps read properties set earlier.
        /// AssetName needs AssetId, StatusName needs StatusId, AssignmentCount needs Id, and the -1
        /// requestor marker needs RequestorName.
        /// </summary>
        private WorkOrderDTO SetValuesFromWorkOrder(DBSession dbSession, WorkOrder workOrder, bool includeNotes,
                                                    bool includeRfc)
        {
            Technician technician = null;
            // The full Technician is fetched by name only to read its e-mail and SMS addresses. A
            // missing technician is swallowed and leaves technician null.
            using (Administration admin = AdministrationFactory.GetInstance(dbSession.Credentials))
            {
                try
                {
                    technician = workOrder.AssignedTechnician == null ? null : admin.GetTechnicianByName(dbSession, workOrder.AssignedTechnician.Name);
                }
                catch (ObjectNotFoundException)
                {
                }
            }

            #region Values

            AssetId = workOrder.AssetId;
            AssetName = GetAssetName(dbSession, AssetId);
            AssignedTechnician = workOrder.AssignedTechnician != null ? workOrder.AssignedTechnician.Name : null;
            string emailAddress;
            // Falls back to an empty string, not null, both when there is no technician and when
            // it has no readable address.
            TechnicianEmailAddress = technician == null ? String.Empty :
                (technician.TryGetEmailAddress(out emailAddress) ? emailAddress : String.Empty);
            {
                string smsEmailAddress = null;
                // 160 is the starting length passed by ref. Whatever TryGetTextMessageAddress
                // leaves in maxLength is stored even when it returns false; only the address falls
                // back to empty.
                int maxLength = 160;
                TechnicianSmsEmailAddress =
                    technician == null || !technician.TryGetTextMessageAddress(ref smsEmailAddress, ref maxLength)
                        ? String.Empty
                        : smsEmailAddress;
                TechnicianSmsEmailMaxLength = maxLength;
            }

            Category = workOrder.Category != null ? workOrder.Category.Name : null;
            EnteredCompletionDate = workOrder.EnteredCompletionDate;
            ExpectedCompletionDate = workOrder.ExpectedCompletionDate;
            Id = workOrder.Id;
            Identifier = workOrder.Identifier;
            CreatedDate = workOrder.CreatedDate;
            AssignedDate = workOrder.AssignedDate;
            RequestorEnteredDate = workOrder.RequestorEnteredDate;
            // Location, department, hours, charge and rate all come from the first invoice line
            // item, so the invoice must have at least one.
            Location = workOrder.Invoice.LineItems[0].Location != null
                           ? workOrder.Invoice.LineItems[0].Location.Name
                           : null;
            Department = workOrder.Invoice.LineItems[0].Department != null
                             ? workOrder.Invoice.LineItems[0].Department.Name
                             : null;
            DepartmentNumber = workOrder.Invoice.LineItems[0].DepartmentNumber != null
                                   ? workOrder.Invoice.LineItems[0].DepartmentNumber.Number
                                   : null;
            Priority = workOrder.Priority != null ? workOrder.Priority.Name : null;
            Hours = workOrder.Invoice.LineItems[0].Hours;
            Charge = workOrder.Invoice.LineItems[0].Charge;
            Rate = workOrder.Invoice.LineItems[0].Rate;
            IsClosed = workOrder.IsClosed;
            PolicyDueDate = workOrder.PolicyDueDate;
            // Requestor and Requestor.Phone must be non-null here. The name prefers the linked
            // user's full name over the free-text name.
            RequestorUserId = workOrder.Requestor.User == null ? (int?)null : workOrder.Requestor.User.Id;
            RequestorName = workOrder.Requestor.User != null ? workOrder.Requestor.User.FullName : workOrder.Requestor.Name;
            RequestorPhoneNumber = workOrder.Requestor.Phone.Number;
            RequestorId = workOrder.Requestor.Id;
            string requestorEmailAddress;
            RequestorEmailAddress = workOrder.Requestor.TryGetEmailAddress(out requestorEmailAddress) ? requestorEmailAddress : String.Empty;
            NotificationCcAddress = workOrder.NotificationCcAddress;
            NotificationBccAddress = workOrder.NotificationBccAddress;
            // A requestor known only by name gets RequestorUserId -1, so the UI can tell a named
            // contact apart from no requestor at all.
            if (RequestorUserId == null &&
                !String.IsNullOrEmpty(RequestorName))
            {
                RequestorUserId = -1;
            }
            SkillRoutingPolicyName = workOrder.SkillRoutingPolicyName;
            SkillRoutingTechnician = workOrder.SkillRoutingTechnician != null ? workOrder.SkillRoutingTechnician.Name : null;
            CanSkillRoutingAutoApply = workOrder.CanSkillRoutingAutoApply;
            SLAName = workOrder.SLAName;
            WorkOrderLifecyclePolicyName = workOrder.WorkOrderLifecyclePolicyName;
            // With no status on the work order, the id falls back to 1, and the name for that id
            // is still looked up in the cache.
            StatusId = workOrder.Status != null ? workOrder.Status.Id : 1;
            StatusName =
                GetStatusLocalizedName(dbSession.Credentials, StatusId);
            SubType = workOrder.SubType != null ? workOrder.SubType.Name : null;
            Summary = workOrder.Summary;
            Type = workOrder.Type != null ? workOrder.Type.Name : null;
            // Fixed slots: six text, four date, one numeric, one integer and eight lookup
            // user-defined fields. An 'as' cast yields null when a slot holds a value of another
            // type.
            UdfText1 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][0].Value as string;
            UdfText2 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][1].Value as string;
            UdfText3 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][2].Value as string;
            UdfText4 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][3].Value as string;
            UdfText5 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][4].Value as string;
            UdfText6 = workOrder.UserDefinedFields[UserDefinedFieldType.Text][5].Value as string;
            UdfDate1 = workOrder.UserDefinedFields[UserDefinedFieldType.Date][0].Value as DateTime?;
            UdfDate2 = workOrder.UserDefinedFields[UserDefinedFieldType.Date][1].Value as DateTime?;
            UdfDate3 = workOrder.UserDefinedFields[UserDefinedFieldType.Date][2].Value as DateTime?;
            UdfDate4 = workOrder.UserDefinedFields[UserDefinedFieldType.Date][3].Value as DateTime?;
            UdfNumeric = workOrder.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value as double?;
            UdfInt = workOrder.UserDefinedFields[UserDefinedFieldType.Int][0].Value as int?;
            UdfLookup1 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][0].Value as string;
            UdfLookup2 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][1].Value as string;
            UdfLookup3 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][2].Value as string;
            UdfLookup4 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][3].Value as string;
            UdfLookup5 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][4].Value as string;
            UdfLookup6 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][5].Value as string;
            UdfLookup7 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][6].Value as string;
            UdfLookup8 = workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][7].Value as string;
            AttachmentCount = workOrder.Attachments.Count;
            WorkOrderClassification = workOrder.WorkOrderClassification;
            // Each flag comes from its own runtime type test on the work order's class.
            IsAssignment = (workOrder is Assignment);
            IsIncident = (workOrder is Incident);
            IsIncidentTemplate = (workOrder is IncidentTemplate);
            IsAssignmentTemplate = (workOrder is AssignmentTemplate);
            WasLocked = workOrder.WasLocked;
            LockedBy = workOrder.LockedBy;
            // Only assignments carry a parent incident id. For other types ParentIncidentId is not
            // touched.
            if (IsAssignment)
            {
                ParentIncidentId = ((Assignment)workOrder).ParentIncidentId;
            }
            // Child assignments are counted only for incidents and incident templates. Otherwise
            // AssignmentCount stays at whatever it already held, which is 0 on a new snapshot.
            if (IsIncident || IsIncidentTemplate)
            {
                AssignmentCount = GetAssignmentCount(dbSession, Id);
            }
            EventPolicyAndSlaName = GetEventPolicyAndSlaName(dbSession, workOrder);

            if (includeNotes)
            {
                Notes = GetNotes(workOrder);
            }

            if (includeRfc)
            {
                RequestForChange = GetRequestForChange(dbSession, workOrder);
            }

            // Returns this object; the caller in this class ignores the return value.
            return this;
            #endregion
        }

        /// <summary>
        /// Returns null without any licensing call when workOrder.Id is 0.
        /// </summary>
        private RequestForChangeDTO GetRequestForChange(DBSession dbSession, WorkOrder workOrder)
        {
            RequestForChangeDTO rfc = null;

            if (workOrder.Id != 0)
            {
                using (Licensing licensing = LicensingFactory.GetInstance(dbSession.Credentials))
                {
                    // A missing license counts the same as an unlicensed Change Management
                    // feature, and the RFC lookup is skipped.
                    License license = licensing.GetLicense();

                    // check to see if this installation is licensed for Change Management
                    if (license != null && license.IsItemLicensed(LicenseItemName.ChangeManagement))
                    {
                        using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(dbSession.Credentials))
                        {
                            // get Change Management info.
                            RequestForChange requestForChange;
                            // IsChangeControlled reports whether a request for change controls
                            // this work order and passes that request back through the out
                            // parameter. It is wrapped only when the answer is true.
                            bool isChangeControlled = changeManagement.IsChangeControlled(dbSession, workOrder.Id,
                                                                                          out requestForChange);
                            if (isChangeControlled)
                            {
                                rfc = new RequestForChangeDTO(dbSession.Credentials, requestForChange, false);
                            }
                        }
                    }
                }
            }
            return rfc;
        }

        /// <summary>
        /// Always returns a list, never null. It is empty for a new unsaved work order or when
        /// CloneWorkOrderNotes returns null.
        /// </summary>
        private List<WorkOrderNoteDTO> GetNotes(WorkOrder workOrder)
        {
            List<WorkOrderNoteDTO> notes = new List<WorkOrderNoteDTO>();
            if (!workOrder.IsWorkOrderNewAndUnsaved)
            {
                WorkOrderNoteCollection clone = workOrder.CloneWorkOrderNotes();
                if (clone != null)
                {
                    // Orders notes by CreatedDate, using the sort direction from the help desk
                    // notes configuration. The sort is applied to the collection returned by
                    // CloneWorkOrderNotes.
                    clone.ApplySort("CreatedDate", TrackIt.Business.HelpDesk.HelpDesk.ConfigurationManager.NotesConfiguration.NotesSort);
                    foreach (WorkOrderNote note in clone)
                    {
                        notes.Add(new WorkOrderNoteDTO(note));
                    }
                }
            }
            return notes;
        }

        /// <summary>
        /// Asks the help desk service for the number of assignments under the given work order id,
        /// on the caller's session.
        /// </summary>
        private int GetAssignmentCount(DBSession dbSession, int workOrderId)
        {
            using (var helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
            {
                return helpDesk.GetAssignmentsCount(dbSession, workOrderId);
            }
        }

        /// <summary>
        /// Delegates to the help desk service to build the event policy and SLA display name for
        /// the work order.
        /// </summary>
        private string GetEventPolicyAndSlaName(DBSession dbSession, WorkOrder workOrder)
        {
            using (var helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
            {
                return helpDesk.GetEventPolicyAndSlaName(dbSession, workOrder);
            }
        }

        /// <summary>
        /// Scans the cached work order status entities in a linear pass and returns the first
        /// LocalizedName whose Id matches. It returns null when no status matches.
        /// </summary>
        private string GetStatusLocalizedName(SecurityCredentials credentials, int statusId)
        {
            string statusName = null;
            // The cache instance is obtained without credentials; the credentials are passed to
            // GetEntities instead.
            using (var cache = CacheFactory.GetInstance(null))
            {
                IBOMCollection statuses = cache.GetEntities(CachedEntityType.WorkOrderStatusInfoEntityType, credentials);
                foreach (WorkOrderStatusInfo status in statuses)
                {
                    if (status.Id == statusId)
                    {
                        statusName = status.LocalizedName;
                        break;
                    }
                }
            }
            return statusName;
        }

        /// <summary>
        /// Returns null when assetId has no value. Any exception from the inventory lookup,
        /// including a missing asset, is logged and swallowed, so the name stays null and
        /// population continues.
        /// </summary>
        private string GetAssetName(DBSession dbSession, int? assetId)
        {
            string assetName = null;
            if (assetId.HasValue)
            {
                try
                {
                    using (TrackIt.Business.Inventory.Inventory inventory = InventoryFactory.GetInstance(dbSession.Credentials))
                    {
                        AssetInfo asset = inventory.GetAssetInfo(dbSession, assetId.Value);
                        assetName = asset.Name;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Asset info not found for id = {0}", assetId.Value);
                }
            }
            return assetName;
        }

        /// <summary>
        /// With no permission object, everything is permitted and the snapshot is editable.
        /// Otherwise the three Permit flags copy the permission object, and IsReadOnly is derived
        /// separately.
        /// </summary>
        private void SetPermissions(SecurityCredentials credentials, WorkOrder workOrder,
            WorkOrderPermission permissions)
        {
            if (permissions != null)
            {
                PermitDelete = permissions.CanBeDeleted;
                PermitModify = permissions.CanBeModified;
                PermitView = permissions.CanBeViewed;

                // Must be locked (was locked or already locked by self) and authorized in order to get an actionable work order
                bool actionable = true;
                // A new unsaved work order is always actionable. A saved one must be locked (newly
                // or already by this user), modifiable and authorized for ModifyWorkOrder. For
                // example, a saved work order locked by someone else has both lock flags false, so
                // it becomes read-only even when PermitModify is true.
                if (!workOrder.IsWorkOrderNewAndUnsaved)
                {
                    if ((workOrder.WasLocked || workOrder.WasAlreadyLockedBySelf)
                        && permissions.CanBeModified
                        && IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.ModifyWorkOrder)
                        )
                    {
                        actionable = true;
                    }
                    else
                    {
                        actionable = false;
                    }
                }

                IsReadOnly = !actionable;
            }
            else
            {
                PermitDelete = true;
                PermitModify = true;
                PermitView = true;
                IsReadOnly = false;
            }
        }

        #endregion

        #region Update Business Object
        /// <summary>
        /// Writes the snapshot back with closeParentIncident set to false.
        /// </summary>
        public void UpdateWorkOrder(DBSession dbSession, WorkOrder workOrder)
        {
            UpdateWorkOrder(dbSession, workOrder, false);
        }

        /// <summary>
        /// Expects the same work order shape that SetValuesFromWorkOrder read: a Requestor with a
        /// Phone, at least one invoice line item, and the fixed user-defined field slots.
        /// </summary>
        public void UpdateWorkOrder(DBSession dbSession, WorkOrder workOrder, bool closeParentIncident)
        {
            // The requestor is resolved first, because it may need a database lookup through the
            // session.
            UpdateWorkOrderRequestor(dbSession, workOrder);

            workOrder.AssetId = AssetId;
            // Lookup references are rebuilt from their display names. An empty or null name clears
            // the reference.
            workOrder.AssignedTechnician = String.IsNullOrEmpty(AssignedTechnician) ? null : new TechnicianInfo(AssignedTechnician);

            // Creation, assignment and requestor-entered dates are copied only while the work
            // order still has the undefined id, so a saved work order keeps its stored values.
            if (workOrder.Id == UndefinedId)
            {
                workOrder.CreatedDate = CreatedDate;
                workOrder.AssignedDate = AssignedDate;
                workOrder.RequestorEnteredDate = RequestorEnteredDate;
            }

            // Dates are written through the getters, so they reach the work order as local-time
            // values.
            workOrder.EnteredCompletionDate = EnteredCompletionDate;
            workOrder.ExpectedCompletionDate = ExpectedCompletionDate;
            workOrder.Invoice.LineItems[0].Location = String.IsNullOrEmpty(Location) ? null : new LocationInfo(Location);
            workOrder.Invoice.LineItems[0].Department = String.IsNullOrEmpty(Department) ? null : new DepartmentInfo(Department);
            workOrder.Invoice.LineItems[0].DepartmentNumber = String.IsNullOrEmpty(DepartmentNumber) ? null : new DepartmentNumberInfo(DepartmentNumber);
            workOrder.Invoice.LineItems[0].Hours = Hours;
            workOrder.Invoice.LineItems[0].Charge = Charge;
            workOrder.Priority = String.IsNullOrEmpty(Priority) ? null : new PriorityInfo(Priority);
            workOrder.PolicyDueDate = PolicyDueDate;
            // EmptyStringToNull turns blank form input into null, so clearing a text box clears
            // the stored value.
            workOrder.Summary = StringUtility.EmptyStringToNull(Summary);
            workOrder.Type = String.IsNullOrEmpty(Type) ? null : new WorkOrderTypeInfo(Type);
            workOrder.SubType = String.IsNullOrEmpty(SubType) ? null : new WorkOrderTypeInfo(SubType);
            workOrder.Category = String.IsNullOrEmpty(Category) ? null : new WorkOrderTypeInfo(Category);
            workOrder.UserDefinedFields[UserDefinedFieldType.Text][0].Value = StringUtility.EmptyStringToNull(UdfText1);
            workOrder.UserDefinedFields[UserDefinedFieldType.Text][1].Value = StringUtility.EmptyStringToNull(UdfText2);
            workOrder.UserDefinedFields[UserDefinedFieldType.Text][2].Value = StringUtility.EmptyStringToNull(UdfText3);
            workOrder.UserDefinedFields[UserDefinedFieldType.Text][3].Value = StringUtility.EmptyStringToNull(UdfText4);
            workOrder.UserDefinedFields[UserDefinedFieldType.Text][4].Value = StringUtility.EmptyStringToNull(UdfText5);
            workOrder.UserDefinedFields[UserDefinedFieldType.Text][5].Value = StringUtility.EmptyStringToNull(UdfText6);
            workOrder.UserDefinedFields[UserDefinedFieldType.Date][0].Value = UdfDate1;
            workOrder.UserDefinedFields[UserDefinedFieldType.Date][1].Value = UdfDate2;
            workOrder.UserDefinedFields[UserDefinedFieldType.Date][2].Value = UdfDate3;
            workOrder.UserDefinedFields[UserDefinedFieldType.Date][3].Value = UdfDate4;
            workOrder.UserDefinedFields[UserDefinedFieldType.Numeric][0].Value = UdfNumeric;
            workOrder.UserDefinedFields[UserDefinedFieldType.Int][0].Value = UdfInt;
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][0].Value = StringUtility.EmptyStringToNull(UdfLookup1);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][1].Value = StringUtility.EmptyStringToNull(UdfLookup2);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][2].Value = StringUtility.EmptyStringToNull(UdfLookup3);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][3].Value = StringUtility.EmptyStringToNull(UdfLookup4);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][4].Value = StringUtility.EmptyStringToNull(UdfLookup5);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][5].Value = StringUtility.EmptyStringToNull(UdfLookup6);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][6].Value = StringUtility.EmptyStringToNull(UdfLookup7);
            workOrder.UserDefinedFields[UserDefinedFieldType.Lookup][7].Value = StringUtility.EmptyStringToNull(UdfLookup8);
            workOrder.NotificationCcAddress = StringUtility.EmptyStringToNull(NotificationCcAddress);
            workOrder.NotificationBccAddress = StringUtility.EmptyStringToNull(NotificationBccAddress);
        }

        /// <summary>
        /// Reconciles the requestor in three steps: relink the user, drop the user, then set name
        /// and phone.
        /// </summary>
        private void UpdateWorkOrderRequestor(DBSession dbSession, WorkOrder workOrder)
        {
            // A user counts as selected only when RequestorUserId is present and above
            // UndefinedId.
            bool hasRequestorUserValue = RequestorUserId != null && RequestorUserId > UndefinedId;

            // The user is fetched again only when the selected id differs from the linked one. For
            // example, id 42 against a linked user 17 loads user 42, while id 42 against user 42
            // makes no call.
            if (hasRequestorUserValue && (workOrder.Requestor.User == null || workOrder.Requestor.User.Id != RequestorUserId.Value))
            {
                using (Administration admin = AdministrationFactory.GetInstance(dbSession.Credentials))
                {
                    workOrder.Requestor.User = admin.GetUser(dbSession, RequestorUserId);
                }
            }

            // When no user is selected, any linked user is removed so that the free-text name
            // takes effect.
            if (!hasRequestorUserValue && workOrder.Requestor.User != null)
            {
                workOrder.Requestor.User = null;
            }

            // The typed name is stored only when no user is linked; a linked user supplies the
            // name itself.
            if (workOrder.Requestor.User == null)
            {
                workOrder.Requestor.Name = StringUtility.EmptyStringToNull(RequestorName);
            }

            // The phone number is always overwritten, including with null when the field is blank.
            workOrder.Requestor.Phone.Number = StringUtility.EmptyStringToNull(RequestorPhoneNumber);
        }

        #endregion
    }
}
