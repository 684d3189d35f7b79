/*
 * Carries work orders through their life on a database session supplied by the caller: reading and
 * locking, permission checks, validation and storing with an audit trail, copying, deleting,
 * moving between incidents and assignments, status changes, and the knowledge base of solutions
 * and topics. Most methods work on a DBSession passed in by the caller, so the connection and
 * transaction stay with the caller; GetAllOpenAssignmentIds opens and closes a session of its own.
 * The technician's SecurityCredentials, set once in the constructor, decide rights and whose locks
 * count as another technician's, read from EntityLock rows keyed by entity type name and id.
 * PersistWorkOrder is the full store path: it validates, numbers new notes, records before and
 * after values with AutoLogRecorder and sends pending message notes, while promoting and
 * reassigning save directly and record only the parent change. Knowledge base writes flag the
 * cached topic and solution lists for refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using TrackIt.Business.Administration;
using TrackIt.Business.Cache;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.HelpDesk;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Security;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The help desk business service: work orders (incidents and their assignments) read,
    /// locked, built, checked and stored, their status changes, the rules that fill fields when
    /// others change, and what previews and messages show of them.
    /// </summary>
    public partial class HelpDesk : IDisposable
    {
        /// <summary>
        /// The table name work order changes are recorded under in the audit trail.
        /// </summary>
        public const string WorkOrderTableName = "TASKS";

        /// <summary>
        /// The credentials are kept for the life of the instance and feed the rights checks, the
        /// lock-holder comparisons and the modifier stamp put on copies.
        /// </summary>
        public HelpDesk(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Each read builds a new HelpDeskConfigurationManager, so no configuration instance is
        /// shared between callers.
        /// </summary>
        public static HelpDeskConfigurationManager ConfigurationManager
        {
            get { return new HelpDeskConfigurationManager(); }
        }

        #region Reading and locking

        /// <summary>
        /// Gets the work order; an unknown id throws HelpDeskException (WorkOrderNotFound).
        /// </summary>
        public WorkOrder GetWorkOrder(DBSession session, int id)
        {
            var workOrder = session.Get<WorkOrder>(id);
            // A missing row surfaces as an exception carrying the id, so callers of this overload
            // never receive null.
            if (workOrder == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.WorkOrderNotFound, id);
            }
            return workOrder;
        }

        /// <summary>
        /// Gets the work order the technician may view and, when asked, locks it for them; another
        /// technician's lock leaves WasLocked false and names its holder in LockedBy.
        /// </summary>
        public WorkOrder GetWorkOrder(DBSession session, int id, bool lockWorkOrder)
        {
            // Existence is checked before rights, so an unknown id reports WorkOrderNotFound even
            // to a technician without the view right.
            var workOrder = GetWorkOrder(session, id);
            if (!UserSecurity.IsAuthorized(Credentials, HelpDeskSecurableOperations.ViewWorkOrder, SecurableOperationPermission.Execute))
            {
                throw new AuthorizationException();
            }
            // Locking is attempted only after the rights check passes; the boolean that
            // LockWorkOrder returns is not passed on to the caller.
            if (lockWorkOrder)
            {
                LockWorkOrder(session, workOrder);
            }
            return workOrder;
        }

        /// <summary>
        /// An unsaved work order (Id 0 or below) has no row to lock, so the short-circuit returns
        /// true without touching the session; a new work order with Id 0 reports success and
        /// session.Lock is never called.
        /// </summary>
        public bool LockWorkOrder(DBSession session, WorkOrder workOrder)
        {
            return workOrder.Id <= 0 || session.Lock<WorkOrder>(workOrder);
        }

        /// <summary>
        /// Releases the technician's lock; false when another technician holds it.
        /// </summary>
        public bool UnlockWorkOrder(DBSession session, WorkOrder workOrder)
        {
            // Same short-circuit as LockWorkOrder: an unsaved work order counts as unlocked
            // without calling the session.
            return workOrder.Id <= 0 || session.Unlock<WorkOrder>(workOrder);
        }

        /// <summary>
        /// Unlike the note category lookup, a missing status is an error: StatusNotFound carries
        /// the id.
        /// </summary>
        public WorkOrderStatus GetWorkOrderStatus(DBSession session, int id)
        {
            var status = session.Get<WorkOrderStatus>(id);
            if (status == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.StatusNotFound, id);
            }
            return status;
        }

        /// <summary>
        /// A null id returns null without querying the session.
        /// </summary>
        public WorkOrderNoteCategory GetWorkOrderNoteCategory(DBSession session, int? id)
        {
            return id.HasValue ? session.Get<WorkOrderNoteCategory>(id.Value) : null;
        }

        /// <summary>
        /// Returns null instead of throwing for an unknown id, which is what lets GetWorkOrderInfos
        /// drop missing ids quietly.
        /// </summary>
        public WorkOrderInfo GetWorkOrderInfo(DBSession session, int id)
        {
            var workOrder = session.Get<WorkOrder>(id);
            return workOrder == null ? null : ToWorkOrderInfo(workOrder);
        }

        /// <summary>
        /// Gets the number and summary of each work order that exists, in the order of the ids.
        /// </summary>
        public WorkOrderInfoCollection GetWorkOrderInfos(DBSession session, IdCollection ids)
        {
            var infos = new WorkOrderInfoCollection();
            // Distinct keeps the first position of a repeated id; for ids 5, 3, 5, 9 with 9
            // missing, the result holds 5 then 3.
            foreach (var id in ids.Distinct())
            {
                var info = GetWorkOrderInfo(session, id);
                if (info != null)
                {
                    infos.Add(info);
                }
            }
            return infos;
        }

        /// <summary>
        /// Assignments are described through the AssignmentInfo subtype so their parent incident id
        /// comes along; any other work order gets a plain WorkOrderInfo with id and summary.
        /// </summary>
        private static WorkOrderInfo ToWorkOrderInfo(WorkOrder workOrder)
        {
            var assignment = workOrder as Assignment;
            return assignment != null
                ? new AssignmentInfo { Id = assignment.Id, Summary = assignment.Summary, ParentIncidentId = assignment.ParentIncidentId }
                : new WorkOrderInfo { Id = workOrder.Id, Summary = workOrder.Summary };
        }

        #endregion

        #region Permissions

        /// <summary>
        /// Tells what the technician may do with the work order: view, modify and delete by the
        /// technician's rights, modify and delete only while no other technician holds its lock.
        /// </summary>
        public WorkOrderPermission GetWorkOrderPermission(DBSession session, int id)
        {
            // A lock held by the current technician does not count, so a technician can still
            // modify or delete a work order they have open themselves. The query matches the
            // WorkOrder type name and the id and does not check that the work order exists.
            bool lockedByOther = session.Query<EntityLock>().Any(l => l.EntityName == typeof(WorkOrder).Name && l.EntityId == id && l.TechnicianId != Credentials.TechnicianId);
            // View, modify and delete rights are each checked through one security instance, which
            // is disposed once the permission object is built.
            using (var security = SecurityFactory.GetInstance())
            {
                return new WorkOrderPermission
                {
                    Id = id,
                    CanBeViewed = security.IsAuthorized(Credentials, HelpDeskSecurableOperations.ViewWorkOrder, SecurableOperationPermission.Execute),
                    CanBeModified = !lockedByOther && security.IsAuthorized(Credentials, HelpDeskSecurableOperations.ModifyWorkOrder, SecurableOperationPermission.Execute),
                    CanBeDeleted = !lockedByOther && security.IsAuthorized(Credentials, HelpDeskSecurableOperations.DeleteWorkOrder, SecurableOperationPermission.Execute),
                };
            }
        }

        public WorkOrderPermissionCollection GetWorkOrderPermissions(DBSession session, IdCollection ids)
        {
            var permissions = new WorkOrderPermissionCollection();
            // One permission per id, in input order; repeated ids are not merged, so ids 4, 4 give
            // two entries.
            permissions.AddRange(ids.Select(id => GetWorkOrderPermission(session, id)));
            return permissions;
        }

        /// <summary>
        /// Tells whether the work order can be opened; when not, why.
        /// </summary>
        public bool VerifyOpenWorkOrderAction(DBSession session, int id, ref OpenWorkOrderFailureReason failureReason)
        {
            // Existence is tested first so a missing work order reports NotFound rather than a
            // rights failure; GetWorkOrderPermission by itself would not notice a missing row.
            if (session.Get<WorkOrder>(id) == null)
            {
                failureReason = OpenWorkOrderFailureReason.NotFound;
                return false;
            }
            if (!GetWorkOrderPermission(session, id).CanBeViewed)
            {
                failureReason = OpenWorkOrderFailureReason.InsufficientRights;
                return false;
            }
            // Every path assigns the ref value, so a reason left in it by the caller never
            // survives a successful check.
            failureReason = OpenWorkOrderFailureReason.None;
            return true;
        }

        #endregion

        #region Building, storing, copying and deleting

        /// <summary>
        /// Fills a new work order: entered and created now by the technician, the requestor and
        /// assigned technician empty.
        /// </summary>
        public WorkOrder BuildWorkOrder(WorkOrder workOrder, TechnicianInfo technicianInfo, bool initialize)
        {
            // With initialize false the work order comes back exactly as given; with true, one
            // DateTime.Now reading is used for all three dates so they match to the tick.
            if (initialize)
            {
                var now = DateTime.Now;
                workOrder.CreatedDate = now;
                workOrder.RequestorEnteredDate = now;
                workOrder.LastModifiedBy = technicianInfo;
                workOrder.LastModifiedDate = now;
            }
            // The same instance is returned, not a copy.
            return workOrder;
        }

        /// <summary>
        /// Builds an assignment of the incident, carrying over its summary, requestor, asset,
        /// priority, type and billing line.
        /// </summary>
        public Assignment BuildAssignment(Incident incident)
        {
            // A null incident is reported as NotAnIncident with an empty string as its argument.
            if (incident == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.NotAnIncident, string.Empty);
            }
            // The incident's first invoice line supplies the billing values; at least one line
            // item is expected to exist.
            var line = incident.Invoice.LineItems[0];
            var assignment = new Assignment
            {
                ParentIncidentId = incident.Id,
                Summary = incident.Summary,
                AssetId = incident.AssetId,
                Priority = incident.Priority,
                Type = incident.Type,
                SubType = incident.SubType,
                Category = incident.Category,
                ExpectedCompletionDate = incident.ExpectedCompletionDate,
            };
            // Requestor values are copied field by field into the requestor object the new
            // assignment already has, rather than sharing the incident's requestor object.
            assignment.Requestor.User = incident.Requestor.User;
            assignment.Requestor.Name = incident.Requestor.Name;
            assignment.Requestor.Phone.Number = incident.Requestor.Phone.Number;
            // The assignment's first line is replaced with a fresh item holding only location,
            // department, department number and rate; hours and charge are not carried over.
            assignment.Invoice.LineItems[0] = new InvoiceLineItem { Location = line.Location, Department = line.Department, DepartmentNumber = line.DepartmentNumber, Rate = line.Rate };
            return assignment;
        }

        /// <summary>
        /// Stores without change management, so no request for change is created.
        /// </summary>
        public void PersistWorkOrder(DBSession session, WorkOrder workOrder)
        {
            PersistWorkOrder(session, workOrder, null);
        }

        /// <summary>
        /// Checks and stores the work order. Required fields must have values and list fields must
        /// name entries of their lists; new notes get their numbers; every field change is
        /// recorded in the audit trail. A change management policy puts a new work order under
        /// change control.
        /// </summary>
        public void PersistWorkOrder(DBSession session, WorkOrder workOrder, ChangeManagementPolicy changeManagementPolicy)
        {
            // Validation runs before anything is read or written by this call, so a missing
            // required field or an unknown lookup value stops the save with a HelpDeskException.
            Validate(session, workOrder);

            // For an existing work order the stored values are read in a child session, so the
            // before snapshot reflects the database and not the changed object this session may
            // already track; the child is closed in finally even when the read throws. A new work
            // order, or an id with no stored row, leaves before null.
            IDictionary<string, object> before = null;
            if (workOrder.Id > 0)
            {
                var child = session.OpenChild();
                try
                {
                    using (child.Connect())
                    {
                        var stored = child.Get<WorkOrder>(workOrder.Id);
                        before = stored == null ? null : GetAuditValues(stored);
                    }
                }
                finally
                {
                    child.Close();
                }
            }

            // New notes (Id 0 or below) are numbered after the highest note id across all note
            // lists; with notes 3 and 5 present, two new notes become 6 and 7. Numbering comes
            // before the after snapshot so each note gets its own TASKNOTE key.
            int nextNoteId = workOrder.AllNotes().Select(n => n.Id).DefaultIfEmpty(0).Max();
            foreach (var note in workOrder.AllNotes().Where(n => n.Id <= 0))
            {
                note.Id = ++nextNoteId;
            }

            // isNew is read before Save because the test rests on Id, which the save may change;
            // SendNewMessages needs to know the work order had no number when its templates were
            // first built.
            bool isNew = workOrder.Id <= 0;
            session.Save(typeof(WorkOrder), workOrder);
            // Both dictionaries come from GetAuditValues, so the audit trail compares the same set
            // of keys; a null before records every value as new.
            AutoLogRecorder.Record(session, WorkOrderTableName, workOrder.Id, before, GetAuditValues(workOrder));

            // With a policy, a pending request for change with unanimous approval is saved against
            // the Id the save produced.
            if (changeManagementPolicy != null)
            {
                session.Save(new RequestForChange
                {
                    WorkOrderId = workOrder.Id,
                    PolicyName = changeManagementPolicy.Name,
                    Status = RequestForChangeStatusType.Pending,
                    ApprovalWorkflow = ApprovalWorkflowType.Unanimous,
                });
            }
            // Messages go out last, after the work order and its audit record are saved, so a
            // template rebuilt for a new work order can use its stored number.
            SendNewMessages(session, workOrder, isNew);
        }

        /// <summary>
        /// Sends the messages of the message notes added for sending and not sent yet, from the
        /// subject and text the template built (built again for a new work order, now that it has
        /// its number), with the work order's attachments when the note asks; each note is then
        /// marked sent, with the time.
        /// </summary>
        private void SendNewMessages(DBSession session, WorkOrder workOrder, bool isNew)
        {
            // Only notes in ManualSent state are sent. The state moves to MessageSent only after
            // Email.Send returns, so a send that throws leaves that note, and any later notes,
            // unsent.
            foreach (var note in workOrder.EmailMessageNotes.Where(n => n.MessageNoteState == MessageNoteState.ManualSent))
            {
                // For a new work order the subject and text are rebuilt from the template,
                // overwriting what the note held.
                if (isNew)
                {
                    var built = BuildManualNotificationMessageFromTemplate(session, workOrder, note);
                    note.MessageSubject = built.Subject;
                    note.MessageTemplateText = built.Body;
                }
                var message = new Message { Subject = note.MessageSubject, Body = note.MessageTemplateText };
                AddAddresses(message.ToAddresses, note.ToAddress);
                AddAddresses(message.CcAddresses, note.CcAddress);
                AddAddresses(message.BccAddresses, note.BccAddress);
                // Attachments are read only for a stored work order. Each is looked up in the work
                // order attachment repository under a key built from the work order id and file
                // name; files missing from storage are skipped rather than failing the send.
                if (note.IncludeAttachments && workOrder.Id > 0)
                {
                    using (var storage = FileStorageFactory.GetInstance())
                    {
                        var repository = BaseAttachmentFactory.GetBaseAttachment(TrackIt.Application.Web.BaseAttachmentType.WorkOrder).Repository;
                        foreach (var attachment in workOrder.Attachments)
                        {
                            var key = FileStoragePath.GetFileStoragePath(workOrder.Id, attachment.Name);
                            if (storage.Exists(repository, key))
                            {
                                message.Attachments.Add(new Attachment(attachment.Name, storage.Get(repository, key).RawBytes));
                            }
                        }
                    }
                }
                Email.Send(message);
                note.MessageNoteState = MessageNoteState.MessageSent;
                note.MessageSentDate = DateTime.Now;
            }
        }

        private void Validate(DBSession session, WorkOrder workOrder)
        {
            // The required-field switches come from the help desk settings file and default to
            // false, so summary and requestor are optional unless configured; status is required
            // in every case.
            var settings = new SettingsFile(HelpDeskConfigurationManager.ConfigurationLocatorKey);
            if (settings.GetBoolean("RequiredFields", "summary", false) && string.IsNullOrWhiteSpace(workOrder.Summary))
            {
                throw new HelpDeskException(HelpDeskErrorCode.RequiredFieldMissing, "Summary");
            }
            if (settings.GetBoolean("RequiredFields", "requestor", false) && string.IsNullOrWhiteSpace(workOrder.Requestor.FullName))
            {
                throw new HelpDeskException(HelpDeskErrorCode.RequiredFieldMissing, "Requestor");
            }
            if (workOrder.Status == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.RequiredFieldMissing, "Status");
            }

            // Each lookup field is matched ignoring case and replaced with the stored spelling, so
            // 'high' is saved as 'High' when a priority named 'High' exists; an unmatched value
            // throws InvalidLookupValue with the field name and value.
            var line = workOrder.Invoice.LineItems[0];
            if (workOrder.Priority != null)
            {
                workOrder.Priority = new PriorityInfo(Resolve(session.Query<Priority>().Select(p => p.Name), workOrder.Priority.Name, "Priority"));
            }
            // Type is resolved only among top-level types, those with no parent.
            if (workOrder.Type != null)
            {
                workOrder.Type = new WorkOrderTypeInfo(Resolve(session.Query<WorkOrderType>().Where(t => t.ParentId == null).Select(t => t.Name), workOrder.Type.Name, "Type"));
            }
            // SubType is matched only among children of the already resolved Type, and Category
            // only among children of the resolved SubType, so the order of these three steps
            // matters; a SubType given without a Type finds no candidates and is rejected.
            if (workOrder.SubType != null)
            {
                workOrder.SubType = new WorkOrderTypeInfo(Resolve(GetChildTypeNames(session, workOrder.Type), workOrder.SubType.Name, "SubType"));
            }
            if (workOrder.Category != null)
            {
                workOrder.Category = new WorkOrderTypeInfo(Resolve(GetChildTypeNames(session, workOrder.SubType), workOrder.Category.Name, "Category"));
            }
            if (line.Location != null)
            {
                line.Location = new LocationInfo(Resolve(session.Query<Location>().Select(l => l.Name), line.Location.Name, "Location"));
            }
            if (line.Department != null)
            {
                line.Department = new DepartmentInfo(Resolve(session.Query<Department>().Select(d => d.Name), line.Department.Name, "Department"));
            }
            // Department numbers are matched on Number ignoring case and replaced by the stored
            // entry's info object.
            if (line.DepartmentNumber != null)
            {
                var number = session.Query<DepartmentNumber>().FirstOrDefault(d => string.Equals(d.Number, line.DepartmentNumber.Number, StringComparison.OrdinalIgnoreCase));
                if (number == null)
                {
                    throw new HelpDeskException(HelpDeskErrorCode.InvalidLookupValue, "DepartmentNumber", line.DepartmentNumber.Number);
                }
                line.DepartmentNumber = number.ToDepartmentNumberInfo();
            }
            // The technician is looked up by name through the administration service; its
            // ObjectNotFoundException is turned into the same InvalidLookupValue error the other
            // lookups raise.
            if (workOrder.AssignedTechnician != null)
            {
                using (var administration = AdministrationFactory.GetInstance(Credentials))
                {
                    try
                    {
                        workOrder.AssignedTechnician = administration.GetTechnicianByName(session, workOrder.AssignedTechnician.Name).ToTechnicianInfo();
                    }
                    catch (ObjectNotFoundException)
                    {
                        throw new HelpDeskException(HelpDeskErrorCode.InvalidLookupValue, "AssignedTechnician", workOrder.AssignedTechnician.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first name equal to the given one ignoring case. The names are enumerated in
        /// memory here; a null name matches only a null entry.
        /// </summary>
        private static string Resolve(IEnumerable<string> names, string name, string fieldName)
        {
            var match = names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.InvalidLookupValue, fieldName, name);
            }
            return match;
        }

        /// <summary>
        /// Collects the ids of every type whose name equals the parent's name ignoring case, then
        /// returns the names of types whose ParentId is one of them; a parent 'Hardware' with id 3
        /// gives the names of types with ParentId 3. A null parent leaves the id list empty, so no
        /// names come back.
        /// </summary>
        private static IEnumerable<string> GetChildTypeNames(DBSession session, WorkOrderTypeInfo parent)
        {
            var types = session.Query<WorkOrderType>();
            var parentNames = parent == null ? new List<string>() : new List<string> { parent.Name };
            var parentIds = types.Where(t => parentNames.Contains(t.Name, StringComparer.OrdinalIgnoreCase)).Select(t => (int?)t.Id).ToList();
            return types.Where(t => parentIds.Contains(t.ParentId)).Select(t => t.Name);
        }

        /// <summary>
        /// Gets the values of the work order's fields as the audit trail records them.
        /// </summary>
        private static IDictionary<string, object> GetAuditValues(WorkOrder workOrder)
        {
            // Keys name the table and column each value is recorded under; the first invoice line
            // supplies the billing columns.
            var line = workOrder.Invoice.LineItems[0];
            var values = new Dictionary<string, object>
            {
                { "TASKS.SUMMARY", workOrder.Summary },
                { "TASKS.STATUS", workOrder.Status == null ? null : workOrder.Status.Name },
                { "TASKS.PRIORITY", workOrder.Priority == null ? null : workOrder.Priority.Name },
                { "TASKS.TYPE", workOrder.Type == null ? null : workOrder.Type.Name },
                { "TASKS.SUBTYPE", workOrder.SubType == null ? null : workOrder.SubType.Name },
                { "TASKS.CATEGORY", workOrder.Category == null ? null : workOrder.Category.Name },
                { "TASKS.RESPONS", workOrder.AssignedTechnician == null ? null : workOrder.AssignedTechnician.Name },
                { "TASKS.REQUESTOR", workOrder.Requestor.FullName },
                { "TASKS.PHONE", workOrder.Requestor.Phone == null ? null : workOrder.Requestor.Phone.Number },
                { "TASKS.LOCATION", line.Location == null ? null : line.Location.Name },
                { "TASKS.DEPARTMENT", line.Department == null ? null : line.Department.Name },
                { "TASKS.DEPTNUM", line.DepartmentNumber == null ? null : line.DepartmentNumber.Number },
                { "TASKS.HOURS", line.Hours },
                { "TASKS.CHARGE", line.Charge },
                { "TASKS.ASSETID", workOrder.AssetId },
                { "TASKS.DUEDATE", workOrder.ExpectedCompletionDate },
                { "TASKS.COMPLETED", workOrder.EnteredCompletionDate },
            };
            // TASKS.PARENTWOID is present only in an assignment's snapshot; incidents have no such
            // key.
            var assignment = workOrder as Assignment;
            if (assignment != null)
            {
                values.Add("TASKS.PARENTWOID", (int?)assignment.ParentIncidentId);
            }
            // Each note gets a key suffixed with its id, such as TASKNOTE.NOTETEXT#7; note ids
            // must be distinct here, since Dictionary.Add throws on a repeated key.
            foreach (var note in workOrder.AllNotes())
            {
                values.Add("TASKNOTE.NOTETEXT#" + note.Id, note.Text);
            }
            return values;
        }

        /// <summary>
        /// Copies the work order as many times as asked, each copy a new work order entered now;
        /// with copyAssignments an incident's assignments are copied under each copy, with
        /// copyAttachments the attachment list comes along. False, with the reason, when the work
        /// order (or the incident of an assignment) is locked by another technician or missing.
        /// </summary>
        public bool TryCopyWorkOrder(DBSession session, int id, int numberOfCopies, bool copyAssignments, bool copyAttachments, out IdCollection copiedWorkOrders, out CopyWorkOrderResult outcome)
        {
            // The out list is created first, so it is never null, even on an early failure.
            copiedWorkOrders = new IdCollection();
            var source = session.Get<WorkOrder>(id);
            if (source == null)
            {
                outcome = new CopyWorkOrderResult(CopyWorkOrderResultType.WorkOrderMissing);
                return false;
            }
            // The checks run in order: missing source, source held by another technician, then,
            // for an assignment, its incident held by another. The holder's name is placed in
            // LockedBy of the object returned in the outcome.
            var holder = FindLockHolder(session, id);
            if (holder != null)
            {
                source.LockedBy = holder;
                outcome = new CopyWorkOrderResult(CopyWorkOrderResultType.SourceWorkOrderLocked) { UnlockableSourceWorkOrder = source };
                return false;
            }
            var sourceAssignment = source as Assignment;
            if (sourceAssignment != null)
            {
                var parentHolder = FindLockHolder(session, sourceAssignment.ParentIncidentId);
                if (parentHolder != null)
                {
                    var parent = session.Get<WorkOrder>(sourceAssignment.ParentIncidentId) as Incident;
                    parent.LockedBy = parentHolder;
                    outcome = new CopyWorkOrderResult(CopyWorkOrderResultType.IncidentLocked) { UnlockableParentIncident = parent };
                    return false;
                }
            }
            try
            {
                // Each copy is stored through PersistWorkOrder, so copies are validated, audited
                // and given note numbers like any new work order. A numberOfCopies of 0 or less
                // stores nothing and still reports Success.
                for (int i = 0; i < numberOfCopies; i++)
                {
                    var copy = CopyOf(session, source, copyAttachments);
                    PersistWorkOrder(session, copy, null);
                    copiedWorkOrders.Add(copy.Id);
                    // For an incident, its assignments are read again and copied under each new
                    // copy; 2 copies of an incident with 3 assignments store 2 incidents and 6
                    // assignments, but copiedWorkOrders lists only the 2 incident ids.
                    if (copyAssignments && source is Incident)
                    {
                        foreach (var assignment in FindAllAssignments(session, source.Id))
                        {
                            var assignmentCopy = (Assignment)CopyOf(session, assignment, copyAttachments);
                            assignmentCopy.ParentIncidentId = copy.Id;
                            PersistWorkOrder(session, assignmentCopy, null);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception during copying is reported as Unexpected instead of propagating;
                // ids of copies stored before it remain in copiedWorkOrders.
                outcome = new CopyWorkOrderResult(CopyWorkOrderResultType.Unexpected);
                return false;
            }
            outcome = new CopyWorkOrderResult(CopyWorkOrderResultType.Success);
            return true;
        }

        /// <summary>
        /// Makes a deep copy by a JSON round trip. TypeNameHandling.Auto writes the runtime type
        /// because the declared type is WorkOrder, so an Assignment comes back as an Assignment,
        /// which the cast in TryCopyWorkOrder relies on; Replace makes deserialized collections
        /// replace defaults instead of adding to them.
        /// </summary>
        private WorkOrder CopyOf(DBSession session, WorkOrder source, bool copyAttachments)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(source, typeof(WorkOrder), new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            var copy = (WorkOrder)Newtonsoft.Json.JsonConvert.DeserializeObject(json, typeof(WorkOrder), new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace });
            // Id 0 marks the copy as new for PersistWorkOrder and LockWorkOrder.
            copy.Id = 0;
            // Status and requestor user are set to the source's objects rather than their JSON
            // copies.
            copy.Status = source.Status;
            copy.Requestor.User = source.Requestor.User;
            // Only issue-description notes are kept, taken from the source's note list, with their
            // category cleared; resolution notes, message notes and, unless asked, attachments
            // start empty.
            copy.IssueDescriptionAndTechnicianNotes = new WorkOrderNoteCollection(source.IssueDescriptionAndTechnicianNotes.Where(n => n.WorkOrderNoteType == WorkOrderNoteType.IssueDescription));
            foreach (var note in copy.IssueDescriptionAndTechnicianNotes)
            {
                note.Category = null;
            }
            copy.ResolutionNotes = new ResolutionWorkOrderNoteCollection();
            copy.EmailMessageNotes = new EmailMessageWorkOrderNoteCollection();
            if (!copyAttachments)
            {
                copy.Attachments = new Core.BOM.FileAttachment.AttachmentCollection();
            }
            // Dates and modifier come from one clock reading and the current credentials.
            var now = DateTime.Now;
            copy.CreatedDate = now;
            copy.RequestorEnteredDate = now;
            copy.LastModifiedBy = new TechnicianInfo(Credentials.TechnicianId, Credentials.Login, Credentials.FullName);
            copy.LastModifiedDate = now;
            return copy;
        }

        /// <summary>
        /// Returns the name of another technician holding a lock on the work order id, or null when
        /// there is no lock or only the current technician holds one.
        /// </summary>
        private string FindLockHolder(DBSession session, int id)
        {
            var held = session.Query<EntityLock>().FirstOrDefault(l => l.EntityName == typeof(WorkOrder).Name && l.EntityId == id && l.TechnicianId != Credentials.TechnicianId);
            return held == null ? null : held.TechnicianName;
        }

        /// <summary>
        /// Deletes the work orders the technician may delete and that no other technician holds;
        /// an incident goes with its assignments. The outcome tells, for each id, what became of it.
        /// </summary>
        public void DeleteWorkOrders(DBSession session, IdCollection ids, out DeleteWorkOrdersOutcome outcome)
        {
            // Each distinct id gets exactly one outcome entry.
            outcome = new DeleteWorkOrdersOutcome();
            foreach (var id in ids.Distinct())
            {
                var workOrder = session.Get<WorkOrder>(id);
                if (workOrder == null)
                {
                    outcome[id] = DeleteWorkOrderFailureReason.NotFound;
                    continue;
                }
                // Permission is read first, but a lock by another technician is reported before
                // the rights test; since CanBeDeleted is already false in that case, this order
                // reports such work orders as Locked rather than InsufficientRights.
                var permission = GetWorkOrderPermission(session, id);
                if (FindLockHolder(session, id) != null)
                {
                    outcome[id] = DeleteWorkOrderFailureReason.Locked;
                    continue;
                }
                if (!permission.CanBeDeleted)
                {
                    outcome[id] = DeleteWorkOrderFailureReason.InsufficientRights;
                    continue;
                }
                // An incident is deleted only if none of its assignments is held by another
                // technician; then the assignments go first and the incident last.
                var assignments = workOrder is Incident ? FindAllAssignments(session, id) : new AssignmentCollection();
                if (assignments.Any(a => FindLockHolder(session, a.Id) != null))
                {
                    outcome[id] = DeleteWorkOrderFailureReason.Locked;
                    continue;
                }
                foreach (var assignment in assignments)
                {
                    DeleteOne(session, assignment);
                }
                DeleteOne(session, workOrder);
                outcome[id] = DeleteWorkOrderFailureReason.Success;
            }
        }

        /// <summary>
        /// Releases the lock, deletes the row and records the summary going to null as the audit
        /// trace of the deletion.
        /// </summary>
        private void DeleteOne(DBSession session, WorkOrder workOrder)
        {
            session.Unlock<WorkOrder>(workOrder);
            session.Delete<WorkOrder>(workOrder.Id);
            AutoLogRecorder.Record(session, WorkOrderTableName, workOrder.Id, new Dictionary<string, object> { { "TASKS.SUMMARY", workOrder.Summary } }, new Dictionary<string, object> { { "TASKS.SUMMARY", null } });
        }

        #endregion

        #region Assignments and incidents

        /// <summary>
        /// Gets the assignments of the incident, by number.
        /// </summary>
        public AssignmentCollection FindAllAssignments(DBSession session, int incidentId)
        {
            // The incidentId > 0 term makes 0 or a negative id return no assignments, so an
            // unsaved incident never matches assignments with an unset parent.
            return new AssignmentCollection(session.Query<WorkOrder>().OfType<Assignment>().Where(a => a.ParentIncidentId == incidentId && incidentId > 0));
        }

        public AssignmentCollection FindOpenAssignments(DBSession session, int incidentId)
        {
            // The full list is filtered in memory on IsClosed.
            return new AssignmentCollection(FindAllAssignments(session, incidentId).Where(a => !a.IsClosed));
        }

        public int GetAssignmentsCount(DBSession session, int incidentId)
        {
            return FindAllAssignments(session, incidentId).Count;
        }

        /// <summary>
        /// Gets the ids of the incident's open assignments, reading them in a session of its own.
        /// </summary>
        public IdCollection GetAllOpenAssignmentIds(int incidentId)
        {
            // Opens a new session with this instance's credentials instead of using a caller's; it
            // is closed in finally even when the query throws.
            var session = DBSession.OpenNew(Credentials);
            try
            {
                using (session.Connect())
                {
                    return new IdCollection(FindOpenAssignments(session, incidentId).Select(a => a.Id));
                }
            }
            finally
            {
                session.Close();
            }
        }

        /// <summary>
        /// Tells whether the assignment is the only one of its incident still open.
        /// </summary>
        public bool IsLastOpenAssignment(DBSession session, Assignment assignment)
        {
            // All is true on an empty list too, so an assignment with no open assignment left also
            // counts as last; with open assignments 7 and 8 the result is false for either, with
            // only 7 open it is true for 7.
            return FindOpenAssignments(session, assignment.ParentIncidentId).All(a => a.Id == assignment.Id);
        }

        /// <summary>
        /// Makes the assignment an incident of its own, keeping its number and fields; its old
        /// incident loses it. It must not be held by another technician.
        /// </summary>
        public Incident PromoteAssignment(DBSession session, int id)
        {
            // Goes through the rights-checking overload without locking; a work order that is not
            // an assignment is refused with NotAnIncident.
            var assignment = GetWorkOrder(session, id, false) as Assignment;
            if (assignment == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.NotAnIncident, id);
            }
            // The assignment must lock for this technician; otherwise WorkOrderLocked carries the
            // id and LockedBy.
            if (!LockWorkOrder(session, assignment))
            {
                throw new HelpDeskException(HelpDeskErrorCode.WorkOrderLocked, id, assignment.LockedBy);
            }
            // A JSON round trip into Incident copies the shared work order fields; id, status,
            // requestor user and the three note lists are then set from the assignment so the
            // incident keeps them.
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(assignment, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
            var incident = Newtonsoft.Json.JsonConvert.DeserializeObject<Incident>(json, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace });
            incident.Id = assignment.Id;
            incident.Status = assignment.Status;
            incident.Requestor.User = assignment.Requestor.User;
            incident.IssueDescriptionAndTechnicianNotes = assignment.IssueDescriptionAndTechnicianNotes;
            incident.ResolutionNotes = assignment.ResolutionNotes;
            incident.EmailMessageNotes = assignment.EmailMessageNotes;
            // Only the parent link is audited: the old incident id changes to null.
            AutoLogRecorder.Record(session, WorkOrderTableName, incident.Id,
                new Dictionary<string, object> { { "TASKS.PARENTWOID", (int?)assignment.ParentIncidentId } },
                new Dictionary<string, object> { { "TASKS.PARENTWOID", null } });
            // The old row is unlocked and deleted before the incident is saved under the same id,
            // so the two never exist together in the session.
            session.Unlock<WorkOrder>(assignment);
            session.Delete<WorkOrder>(assignment.Id);
            session.Save(typeof(WorkOrder), incident);
            return incident;
        }

        /// <summary>
        /// Describes the incident the work orders would be put under: its number and summary.
        /// </summary>
        public string GetAssignToIncidentSummary(DBSession session, int id)
        {
            // Throws WorkOrderNotFound for an unknown id and NotAnIncident for an assignment; the
            // result reads like '#12 Printer jam'.
            var incident = GetWorkOrder(session, id) as Incident;
            if (incident == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.NotAnIncident, id);
            }
            return string.Format("#{0} {1}", incident.Id, incident.Summary);
        }

        /// <summary>
        /// Puts the work orders under the incident as its assignments; an incident moved brings
        /// its own assignments along. Work orders another technician holds, or that this
        /// technician has open, are skipped and reported.
        /// </summary>
        public AssignToIncidentResult AssignToIncident(DBSession session, IdCollection ids, int parentId, TechnicianInfo technicianInfo)
        {
            var parent = GetWorkOrder(session, parentId) as Incident;
            if (parent == null)
            {
                throw new HelpDeskException(HelpDeskErrorCode.NotAnIncident, parentId);
            }
            var result = new AssignToIncidentResult();
            // The target incident's own id is skipped and repeated ids are handled once; an
            // unknown id in the list throws from GetWorkOrder and stops the loop.
            foreach (var id in ids.Distinct().Where(i => i != parentId))
            {
                var workOrder = GetWorkOrder(session, id);
                // A lock by another technician reports the id as locked; any lock still found
                // after that can only be the current technician's, which reports it as open.
                if (FindLockHolder(session, id) != null)
                {
                    result.LockedWorkOrders.Add(id);
                    continue;
                }
                if (session.Query<EntityLock>().Any(l => l.EntityName == typeof(WorkOrder).Name && l.EntityId == id))
                {
                    result.OpenWorkOrders.Add(id);
                    continue;
                }
                // An incident moves with its assignments, which are re-parented straight to the
                // target; incident 12 with assignments 13 and 14 moved under 5 leaves 12, 13 and
                // 14 all assignments of 5.
                var moved = new List<WorkOrder> { workOrder };
                if (workOrder is Incident)
                {
                    moved.AddRange(FindAllAssignments(session, id).Cast<WorkOrder>());
                }
                foreach (var item in moved)
                {
                    var assignment = item as Assignment;
                    int? oldParent = assignment == null ? (int?)null : assignment.ParentIncidentId;
                    // An incident is turned into an Assignment by a JSON round trip, keeping its
                    // id, status, requestor user and note lists; its old row is deleted before the
                    // assignment is saved under the same id.
                    if (assignment == null)
                    {
                        var json = Newtonsoft.Json.JsonConvert.SerializeObject(item, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore });
                        assignment = Newtonsoft.Json.JsonConvert.DeserializeObject<Assignment>(json, new Newtonsoft.Json.JsonSerializerSettings { TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto, ObjectCreationHandling = Newtonsoft.Json.ObjectCreationHandling.Replace });
                        assignment.Id = item.Id;
                        assignment.Status = item.Status;
                        assignment.Requestor.User = item.Requestor.User;
                        assignment.IssueDescriptionAndTechnicianNotes = item.IssueDescriptionAndTechnicianNotes;
                        assignment.ResolutionNotes = item.ResolutionNotes;
                        assignment.EmailMessageNotes = item.EmailMessageNotes;
                        session.Delete<WorkOrder>(item.Id);
                    }
                    assignment.ParentIncidentId = parentId;
                    assignment.LastModifiedBy = technicianInfo;
                    assignment.LastModifiedDate = DateTime.Now;
                    session.Save(typeof(WorkOrder), assignment);
                    // The audit records the parent change: null to the target for a converted
                    // incident, the old incident id to the target for an assignment; assignment 13
                    // above records 12 to 5.
                    AutoLogRecorder.Record(session, WorkOrderTableName, assignment.Id,
                        new Dictionary<string, object> { { "TASKS.PARENTWOID", oldParent } },
                        new Dictionary<string, object> { { "TASKS.PARENTWOID", (int?)parentId } });
                    // Every moved work order is listed, including the assignments brought along
                    // with an incident.
                    result.ModifiedWorkOrders.Add(assignment.Id);
                }
            }
            return result;
        }

        #endregion

        #region Status changes

        /// <summary>
        /// Changes the status of a work order that is not being closed; an assignment cannot be
        /// reopened while its incident is closed.
        /// </summary>
        public void ChangeWorkOrderStatus(DBSession session, WorkOrder workOrder, TechnicianInfo technicianInfo, WorkOrderStatus newStatus, WorkOrderNote note, DateTime? completionDate)
        {
            // Reopening is refused only when a closed assignment is given an Open system status
            // while its incident is closed; a missing incident does not block it.
            var assignment = workOrder as Assignment;
            if (assignment != null && newStatus.SystemStatus == WorkOrderSystemStatus.Open && workOrder.IsClosed)
            {
                var parent = session.Get<WorkOrder>(assignment.ParentIncidentId);
                if (parent != null && parent.IsClosed)
                {
                    throw new WorkOrderStatusChangeException(HelpDeskErrorCode.AssignmentCouldNotBeReopenedError);
                }
            }
            // The fields and note change in memory only; storing them is left to the caller, for
            // example through PersistWorkOrder.
            workOrder.Status = newStatus;
            workOrder.EnteredCompletionDate = completionDate;
            AddStatusNote(workOrder, note);
        }

        /// <summary>
        /// Closes the incident and its open assignments; every assignment must be lockable.
        /// </summary>
        public void CloseIncident(DBSession session, Incident incident, WorkOrderStatus newStatus, DateTime dateCompleted, TechnicianInfo technicianInfo, WorkOrderNote note)
        {
            // Only a status whose system status is Closed may close an incident.
            if (newStatus.SystemStatus != WorkOrderSystemStatus.Closed)
            {
                throw new WorkOrderStatusChangeException(HelpDeskErrorCode.InvalidClosedWorkOrderStatusError);
            }
            // All open assignments are locked before any is changed, so a lock failure stops the
            // close before any assignment status is stored.
            var assignments = FindOpenAssignments(session, incident.Id);
            foreach (var assignment in assignments)
            {
                if (!session.Lock<WorkOrder>(assignment))
                {
                    throw new WorkOrderStatusChangeException(HelpDeskErrorCode.AssignmentCouldNotBeLockedError);
                }
            }
            foreach (var assignment in assignments)
            {
                PersistStatusOfLockedWorkOrder(session, assignment, newStatus, dateCompleted, technicianInfo);
            }
            // The incident itself changes in memory only; its assignments were already stored
            // above.
            incident.Status = newStatus;
            incident.EnteredCompletionDate = dateCompleted;
            AddStatusNote(incident, note);
        }

        /// <summary>
        /// Closes the assignment, and its incident too when asked and it was the last one open.
        /// </summary>
        public void CloseAssignment(DBSession session, Assignment assignment, WorkOrderStatus newStatus, DateTime dateCompleted, TechnicianInfo technicianInfo, WorkOrderNote note, bool closeParentIncident)
        {
            if (newStatus.SystemStatus != WorkOrderSystemStatus.Closed)
            {
                throw new WorkOrderStatusChangeException(HelpDeskErrorCode.InvalidClosedWorkOrderStatusError);
            }
            // The incident is closed too only when asked, when this is the last open assignment,
            // and when the incident exists and is still open; it must lock, or the whole close
            // fails before the assignment is touched.
            if (closeParentIncident && IsLastOpenAssignment(session, assignment))
            {
                var parent = session.Get<WorkOrder>(assignment.ParentIncidentId);
                if (parent != null && !parent.IsClosed)
                {
                    if (!session.Lock<WorkOrder>(parent))
                    {
                        throw new WorkOrderStatusChangeException(HelpDeskErrorCode.IncidentCouldNotBeLockedError);
                    }
                    PersistStatusOfLockedWorkOrder(session, parent, newStatus, dateCompleted, technicianInfo);
                }
            }
            assignment.Status = newStatus;
            assignment.EnteredCompletionDate = dateCompleted;
            AddStatusNote(assignment, note);
        }

        /// <summary>
        /// Stores the new status of a related work order this call locked, then releases the
        /// lock unless the technician held it already.
        /// </summary>
        private void PersistStatusOfLockedWorkOrder(DBSession session, WorkOrder workOrder, WorkOrderStatus newStatus, DateTime? dateCompleted, TechnicianInfo technicianInfo)
        {
            // The change is stored through PersistWorkOrder, so it is validated and audited like
            // any other edit.
            workOrder.Status = newStatus;
            workOrder.EnteredCompletionDate = dateCompleted;
            workOrder.LastModifiedBy = technicianInfo;
            workOrder.LastModifiedDate = DateTime.Now;
            PersistWorkOrder(session, workOrder, null);
            // WasAlreadyLockedBySelf tells whether the technician held the lock before the caller
            // locked it here; only a lock taken just for this change is released.
            if (!workOrder.WasAlreadyLockedBySelf)
            {
                session.Unlock<WorkOrder>(workOrder);
            }
        }

        /// <summary>
        /// A null note adds nothing; a resolution note goes to the resolution list and any other
        /// note to the issue description and technician list, left unnumbered until the next
        /// persist.
        /// </summary>
        private static void AddStatusNote(WorkOrder workOrder, WorkOrderNote note)
        {
            if (note == null)
            {
                return;
            }
            var resolution = note as ResolutionWorkOrderNote;
            if (resolution != null)
            {
                workOrder.ResolutionNotes.Add(resolution);
            }
            else
            {
                workOrder.IssueDescriptionAndTechnicianNotes.Add(note);
            }
        }

        #endregion

        #region Knowledge base

        /// <summary>
        /// Gets the stored solution; throws <see cref="ObjectNotFoundException"/> when none.
        /// </summary>
        public Solution GetSolution(DBSession db, int id)
        {
            // Reads without locking.
            return GetSolution(db, id, false);
        }

        /// <summary>
        /// Gets the stored solution, locking it for the technician when asked; whether the lock
        /// was had is told by WasLocked and LockedBy. Locking marks the cached tree for reloading.
        /// </summary>
        public Solution GetSolution(DBSession db, int id, bool lockSolution)
        {
            // The result of db.Lock is not checked here; SetState later reads the solution's
            // WasLocked. The cache flags are set whether or not the lock was had.
            var solution = db.Get<Solution>(id);
            if (solution == null)
            {
                throw new ObjectNotFoundException("Solution", id);
            }
            if (lockSolution)
            {
                db.Lock(solution);
                RefreshKnowledgeBaseCache();
            }
            return solution;
        }

        public bool LockSolution(DBSession db, Solution solution)
        {
            return db.Lock(solution);
        }

        public bool UnlockSolution(DBSession db, Solution solution)
        {
            return db.Unlock(solution);
        }

        /// <summary>
        /// Stores the solution; the technician needs the right to change work orders.
        /// </summary>
        public void PersistSolution(DBSession db, Solution solution)
        {
            // The right is demanded before the save, so a refused technician writes nothing; the
            // cache is flagged after the save.
            DemandKnowledgeBaseRight();
            db.Save(solution);
            RefreshKnowledgeBaseCache();
        }

        /// <summary>
        /// Deletes the solution with its stored attachments and its lock.
        /// </summary>
        public void DeleteSolution(DBSession db, Solution solution)
        {
            // The row is deleted, then its lock released, then its attachment folder removed, then
            // the cache flagged.
            DemandKnowledgeBaseRight();
            db.Delete<Solution>(solution.Id);
            db.Unlock(solution);
            DeleteStoredAttachments(solution.Id);
            RefreshKnowledgeBaseCache();
        }

        /// <summary>
        /// Gets the HTML of the solution's preview: its summary, topic and description. The
        /// description is written as HTML with anything unsafe taken out.
        /// </summary>
        public string GetSolutionPreview(DBSession db, int id)
        {
            var solution = GetSolution(db, id);
            // The topic path is built from the solution's topic up through its parents, each
            // inserted at the front, so a solution under Printers whose parent is Hardware shows
            // 'Hardware > Printers'.
            var topic = new List<string>();
            for (var t = solution.KnowledgeBaseType; t != null; t = t.Parent)
            {
                topic.Insert(0, t.Name);
            }
            var html = new StringBuilder();
            html.Append("<div class='solution-preview'>");
            // Summary and topic are HTML-encoded as plain text; the description is instead
            // filtered by the AntiXss library's GetSafeHtmlFragment, so its formatting markup can
            // remain. A null description gives an empty div.
            html.AppendFormat("<h3 class='solution-summary'>{0}</h3>", HttpUtility.HtmlEncode(solution.Summary));
            if (topic.Count > 0)
            {
                html.AppendFormat("<div class='solution-topic'>{0}</div>", HttpUtility.HtmlEncode(string.Join(" > ", topic)));
            }
            html.AppendFormat("<div class='solution-description'>{0}</div>", Microsoft.Security.Application.AntiXss.GetSafeHtmlFragment(solution.Description ?? string.Empty));
            html.Append("</div>");
            return html.ToString();
        }

        /// <summary>
        /// Makes the solution public or private. A solution another technician holds is left
        /// as it is: the lock error names the holder.
        /// </summary>
        public void SetSolutionState(DBSession db, int id, SolutionStateType state)
        {
            // Rights are demanded before the solution is locked.
            DemandKnowledgeBaseRight();
            // Passing true locks the solution and flags the cache; SetState then refuses when
            // WasLocked is false.
            var solution = GetSolution(db, id, true);
            if (!SetState(db, solution, state))
            {
                throw new HelpDeskException(DataAccessErrorCode.EntityLockError, "Solution", id, solution.LockedBy);
            }
            RefreshKnowledgeBaseCache();
        }

        /// <summary>
        /// Makes public or private every solution filed under the topic or its subtopics (every
        /// solution for the root, 0). Solutions other technicians hold are left as they are.
        /// </summary>
        /// <returns>Whether every solution was changed.</returns>
        public bool SetSolutionStateForTopic(DBSession db, int topicId, SolutionStateType state)
        {
            DemandKnowledgeBaseRight();
            // Topic 0 means no filter (a null set), so every solution is changed; otherwise the
            // set holds the topic and all its descendants, for example topic 4 with children 7 and
            // 9 gives {4, 7, 9}. A nonzero id with no topic throws ObjectNotFoundException.
            var topicIds = topicId == 0 ? null : new HashSet<int>(Subtree(GetKnowledgeBaseType(db, topicId)).Select(t => t.Id));
            bool allSucceeded = true;
            // Solutions filed under no topic are changed only for topic 0.
            foreach (var solution in db.Query<Solution>().Where(s => topicIds == null || (s.KnowledgeBaseType != null && topicIds.Contains(s.KnowledgeBaseType.Id))))
            {
                // Each solution is locked and changed on its own; &= keeps going after a failure,
                // so one held solution makes the result false without stopping the others.
                db.Lock(solution);
                allSucceeded &= SetState(db, solution, state);
            }
            RefreshKnowledgeBaseCache();
            return allSucceeded;
        }

        /// <summary>
        /// Gets the topic with its parents and children; throws for 0 or a topic that does not
        /// exist. Locking marks the cached tree for reloading.
        /// </summary>
        public KnowledgeBaseType GetKnowledgeBaseType(DBSession db, int id)
        {
            return GetKnowledgeBaseType(db, id, false);
        }

        public KnowledgeBaseType GetKnowledgeBaseType(DBSession db, int id, bool lockTopic)
        {
            // The topic is searched in memory among all topics the DAO returns; id 0 throws unless
            // a topic with id 0 exists.
            var topic = KnowledgeBaseTypeDAO.Instance().GetAll(db).FirstOrDefault(t => t.Id == id);
            if (topic == null)
            {
                throw new ObjectNotFoundException("Topic", id);
            }
            if (lockTopic)
            {
                // The lock result is not checked here; the cache is flagged either way.
                db.Lock(topic);
                RefreshKnowledgeBaseCache();
            }
            return topic;
        }

        /// <summary>
        /// Stores a new topic; the technician needs the right to change work orders.
        /// </summary>
        public void PersistKnowledgeBaseType(DBSession db, KnowledgeBaseType topic)
        {
            DemandKnowledgeBaseRight();
            db.Save(topic);
            RefreshKnowledgeBaseCache();
        }

        public bool UnlockKnowledgeBaseType(DBSession db, KnowledgeBaseType topic)
        {
            return db.Unlock(topic);
        }

        /// <summary>
        /// Lists the topic and the topics under it, all to be deleted with it, and those of them
        /// another technician holds.
        /// </summary>
        public void EnumerateTopicsChildren(DBSession db, KnowledgeBaseType topic, out IdCollection noRightsTopicIds, out IdCollection markedTopicIds)
        {
            // The list starts with the topic itself, followed by its descendants depth first.
            markedTopicIds = new IdCollection(Subtree(topic).Select(t => t.Id));
            var marked = new HashSet<int>(markedTopicIds);
            // Locks held by the session's own technician, taken from db.Credentials rather than
            // this instance, are not counted.
            noRightsTopicIds = new IdCollection(db.Query<EntityLock>()
                .Where(l => l.EntityName == typeof(KnowledgeBaseType).Name && marked.Contains(l.EntityId) && l.TechnicianId != db.Credentials.TechnicianId)
                .Select(l => l.EntityId));
        }

        /// <summary>
        /// Deletes the topic, the topics under it and the solutions filed under them. Nothing is
        /// deleted, and false given, when another technician holds one of them; a technician
        /// without the right is refused. A refused delete rolls the transaction back and releases
        /// the topic's lock unless the technician held it before.
        /// </summary>
        public bool DeleteTopicsInBatch(DBSession db, KnowledgeBaseType topic)
        {
            // Whether the technician held the topic before is read ahead of any lock taken here,
            // so the cleanup below knows whether to keep that lock.
            bool heldBefore = topic.WasAlreadyLockedBySelf;
            bool authorized = UserSecurity.IsAuthorized(Credentials, HelpDeskSecurableOperations.ModifyWorkOrder, SecurableOperationPermission.Execute);
            var topics = Subtree(topic).ToList();
            var ids = new HashSet<int>(topics.Select(t => t.Id));
            var solutions = db.Query<Solution>().Where(s => s.KnowledgeBaseType != null && ids.Contains(s.KnowledgeBaseType.Id)).ToList();
            // An unauthorized technician is refused before any lock is attempted, because || stops
            // at the first true term; All stops at the first topic or solution that will not lock,
            // so later ones are not tried.
            if (!authorized || !topics.All(t => db.Lock(t)) || !solutions.All(s => db.Lock(s)))
            {
                // On refusal the transaction is rolled back and the topic's lock is released when
                // it was not held before this call.
                db.RollbackTransaction();
                if (!heldBefore)
                {
                    db.Unlock(topic);
                }
                if (!authorized)
                {
                    throw new AuthorizationException();
                }
                return false;
            }
            // Solutions are deleted before the topics they are filed under; each also loses its
            // lock and its stored attachments.
            foreach (var solution in solutions)
            {
                db.Delete<Solution>(solution.Id);
                db.Unlock(solution);
                DeleteStoredAttachments(solution.Id);
            }
            // Topics are deleted in subtree order, parent before children.
            foreach (var t in topics)
            {
                db.Delete<KnowledgeBaseType>(t.Id);
                db.Unlock(t);
            }
            // The topic is also removed from its parent's in-memory child list, so the loaded tree
            // no longer shows it.
            if (topic.Parent != null)
            {
                topic.Parent.KnowledgeBaseTypes.Remove(topic);
            }
            RefreshKnowledgeBaseCache();
            return true;
        }

        /// <summary>
        /// Walks the topic tree depth first, parent before children: A with children B (which has
        /// child D) and C gives A, B, D, C. ToList takes a snapshot of each child list when its
        /// level is reached.
        /// </summary>
        private static IEnumerable<KnowledgeBaseType> Subtree(KnowledgeBaseType topic)
        {
            yield return topic;
            foreach (var child in topic.KnowledgeBaseTypes.ToList())
            {
                foreach (var t in Subtree(child))
                {
                    yield return t;
                }
            }
        }

        /// <summary>
        /// Sets the state of a solution the technician holds, saves it, and lets go of a lock
        /// taken only for this; false when another technician holds it.
        /// </summary>
        private static bool SetState(DBSession db, Solution solution, SolutionStateType state)
        {
            // A solution with WasLocked false is left unchanged and unsaved.
            if (!solution.WasLocked)
            {
                return false;
            }
            // Any state other than Private makes the solution public.
            solution.IsPrivate = state == SolutionStateType.Private;
            db.Save(solution);
            if (!solution.WasAlreadyLockedBySelf)
            {
                db.Unlock(solution);
            }
            return true;
        }

        private void DemandKnowledgeBaseRight()
        {
            // Knowledge base writes are guarded by the ModifyWorkOrder right.
            if (!UserSecurity.IsAuthorized(Credentials, HelpDeskSecurableOperations.ModifyWorkOrder, SecurableOperationPermission.Execute))
            {
                throw new AuthorizationException();
            }
        }

        private static void DeleteStoredAttachments(int solutionId)
        {
            // The solution's attachments sit in a folder named by its id in invariant culture, for
            // example '42', inside the solution attachment repository; the whole folder is
            // removed.
            using (var storage = FileStorageFactory.GetInstance())
            {
                storage.DeleteFolder(BaseAttachmentFactory.GetBaseAttachment(Application.Web.BaseAttachmentType.SolutionAttachment).Repository, solutionId.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        private static void RefreshKnowledgeBaseCache()
        {
            // Nothing is reloaded here: the topic and solution-info caches are only flagged for
            // refresh.
            using (var cache = CacheFactory.GetInstance())
            {
                cache.SetRefreshCacheFlag(CachedEntityType.KnowledgeBaseTypeEntityType, true);
                cache.SetRefreshCacheFlag(CachedEntityType.SolutionInfoEntityType, true);
            }
        }

        #endregion
    }
}
