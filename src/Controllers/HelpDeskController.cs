/*
 * Serves the browser's JSON, HTML and image requests for help desk work orders: reading, creating,
 * editing, copying, deleting, messaging, previewing and auditing them. Read-only and one-shot
 * actions connect the request's DatabaseSession, call the HelpDesk, Administration,
 * ChangeManagement or Inventory business objects, and wrap any failure in a JsonActionException
 * that carries a web error code. Editing is stateful. OpenWorkOrder, NewWorkOrder and
 * NewAssignment open a DBSession of their own, build a WorkOrderDTO, and store the entity and
 * session as a ConnectedWorkOrder under the DTO's Guid. The Handle*Changed actions later look the
 * work order up by that Guid, change it in memory and return the recalculated policy fields, and
 * SaveWorkOrder persists it. UnlockWorkOrder ends the edit by releasing the lock and dropping the
 * stored entry and its pending attachments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Web.Script.Serialization;
using TrackIt.Application.Web.Base.Controllers;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Application.Web.Framework.Common;
using TrackIt.Application.Web.Framework.Mvc;
using TrackIt.Application.Web.Framework.Mvc.Attribute;
using TrackIt.Application.Web.TrackItWeb.Models;
using TrackIt.Application.Web.TrackItWeb.Models.HelpDesk;
using TrackIt.Business.Administration;
using TrackIt.Business.ChangeManagement;
using TrackIt.Business.HelpDesk;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.Common;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.BOM.Inventory;
using TrackIt.Core.BOM.Notification;
using TrackIt.Core.Configuration;
using TrackIt.Core.DAO.Administration;
using TrackIt.Core.DataAccess;
using TrackIt.Core.FileStorage;
using TrackIt.Core.Licensing;
using TrackIt.Core.Localization;
using TrackIt.Core.Security;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Application.Web.TrackItWeb.Controllers
{
    /// <summary>
    /// Most actions follow one pattern: connect a session, create the business object inside a
    /// using block, and convert any exception into a JsonActionException. The error code in that
    /// exception tells the client which operation failed.
    /// </summary>
    public class HelpDeskController : TrackItWebController
    {
        /// <summary>
        /// Every Handle*Changed action and ApplySkillRoutingTechnician passes this list to
        /// GetJsonUpdatedFields, so these two policy fields are left out of the JSON they return.
        /// The field is readonly but the array is not, so any code that can reach it could replace
        /// an element.
        /// </summary>
        public static readonly string[] ExcludedWorkOrderPolicyFieldNames = new string[] { "RequestorUserWithInvoiceInfo", "WorkOrderType" };

        /// <summary>
        /// GetUserImage passes this name to GetFileAttachment, together with the user id and image
        /// path, to locate the user's picture.
        /// </summary>
        private const string UserRepositoryName = "UserRepository";
        /// <summary>
        /// GetAssetImage passes this name to GetFileAttachment, together with the asset id and
        /// graphic path, to locate the asset's picture.
        /// </summary>
        private const string AssetRepositoryName = "AssetRepository";
        private const int InvalidStatusChangeDialogCaptionMetadataId = 1860;
        private const int InvalidStatusChangeDialogMessageMetadataId = 1861;
        /// <summary>
        /// GetWorkOrderNameAndErrorMessage chooses among these localized label ids by
        /// HelpDeskErrorCode. UnknownErrorMetadataId is used for any code it does not match.
        /// </summary>
        private const int AssignmentCouldNotBeReopenedErrorMetadataId = 1862;
        private const int InvalidClosedWorkOrderStatusErrorMetadataId = 1863;
        private const int InvalidOpenWorkOrderStatusErrorMetadataId = 1864;
        private const int UnknownErrorMetadataId = 1865;
        /// <summary>
        /// GetWorkOrderNameFromWorkOrderInfo uses these two label ids as the type word at the start
        /// of a work order name. Infos of type AssignmentInfo get the assignment label and all
        /// others get the incident label.
        /// </summary>
        private const int IncidentMetadataId = 1880;
        private const int AssignmentMetadataId = 1881;
        /// <summary>
        /// BuildNewWorkOrder loads the status with this id only when BuildWorkOrder leaves the new
        /// work order without a status.
        /// </summary>
        private const int WorkOrderStatusIdOpen = 1;

        /// <summary>
        /// Matches the HelpDeskNotifier builder methods that BuildTechnicianEmailMessage,
        /// BuildTechnicianTextMessage and BuildRequestorEmailMessage hand to BuildMessage. The
        /// RequestForChange argument is whatever IsChangeControlled returned through its out
        /// parameter.
        /// </summary>
        private delegate Message MessageBuilder(DBSession dbSession, WorkOrder workOrder, RequestForChange requestForChange);

        /// <summary>
        /// The base controller obtains its service through this override. The Service property
        /// below casts base.Service back to HelpDeskControllerService, and that cast holds only
        /// while this method returns that type.
        /// </summary>
        protected override TrackItControllerService CreateService()
        {
            return new HelpDeskControllerService(this);
        }

        #region Class Members

        /// <summary>
        /// Gives access to the connected-work-order store (Store/Get/RemoveConnectedWorkOrder,
        /// GetWorkOrder) that links the stateful edit actions across requests by Guid.
        /// </summary>
        private HelpDeskControllerService Service
        {
            get { return (HelpDeskControllerService)base.Service; }
        }

        #endregion

        #region AssignToIncident

        /// <summary>
        /// Returns the help desk's summary text for the work order id under Summary. The using
        /// blocks dispose what Connect returned and the business object when the call ends. The
        /// business call itself goes through the DatabaseSession property rather than the dbSession
        /// variable.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetAssignToIncidentSummary(int id)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    return JsonSuccessResult(new { Summary = helpDesk.GetAssignToIncidentSummary(DatabaseSession, id) });
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.AssignToIncident);
            }
        }

        /// <summary>
        /// Attaches each work order in ids to the incident parentId. The reply carries three lists
        /// from the business result: the work orders that were modified, those skipped because they
        /// were locked, and those reported as open.
        /// </summary>
        [RequiresDBSession]
        public JsonResult AssignToIncident(IdCollection ids, int parentId)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    AssignToIncidentResult result = helpDesk.AssignToIncident(DatabaseSession, ids, parentId, TechnicianInfo);
                    // Saves the changes AssignToIncident made in the session before anything is
                    // reported. If the save throws, the client gets an AssignToIncident error
                    // instead of the id lists.
                    DatabaseSession.SaveChanges();

                    return JsonSuccessResult(
                        new
                        {
                            ModifiedWorkOrderIds = result.ModifiedWorkOrders,
                            LockedWorkOrderIds = result.LockedWorkOrders,
                            OpenWorkOrderIds = result.OpenWorkOrders
                        });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.AssignToIncident);
            }
        }

        #endregion

        #region PromoteAssignment

        /// <summary>
        /// Turns the assignment with this id into an incident.
        /// </summary>
        [RequiresDBSession]
        public JsonResult PromoteAssignment(int id)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    Incident incident = helpDesk.PromoteAssignment(DatabaseSession, id);
                    // Stamps the current technician and time on the promoted incident before
                    // SaveChanges, so they are saved together with the promotion.
                    incident.LastModifiedBy = TechnicianInfo;
                    incident.LastModifiedDate = DateTime.Now;

                    DatabaseSession.SaveChanges();
                    return JsonSuccessResult();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.PromoteAssignment);
            }
        }

        #endregion

        #region NewAssignment

        /// <summary>
        /// Creates an unsaved assignment under parentWorkOrderId and opens it for editing. It does
        /// not use the request's DatabaseSession. It opens a fresh DBSession, which the stored
        /// ConnectedWorkOrder keeps for the later Handle*Changed and SaveWorkOrder calls that send
        /// this DTO's Guid.
        /// </summary>
        [Compress]
        public JsonResult NewAssignment(int parentWorkOrderId)
        {
            try
            {
                DBSession dbSession = DBSession.OpenNew(ClientCredentials);
                // The using block covers only the scope that Connect returned. The dbSession
                // object itself outlives this request inside the ConnectedWorkOrder.
                using (dbSession.Connect())
                {
                    WorkOrder workOrder = BuildNewWorkOrder(dbSession, TechnicianInfo, parentWorkOrderId);
                    WorkOrderDTO workOrderDTO = BuildWorkOrderDTO(dbSession, workOrder, false, false);
                    // The entry is stored only after the DTO is built, because the Guid that keys
                    // it comes from the DTO. The client must send that Guid back in every later
                    // call for this edit.
                    Service.StoreConnectedWorkOrder(workOrderDTO.Guid, new ConnectedWorkOrder(dbSession, workOrder));
                    return JsonSuccessResult(workOrderDTO);
                }
            }
            catch (JsonActionException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.NewAssignment);
            }
        }

        #endregion

        #region DeleteWorkOrders

        /// <summary>
        /// Deletes the given work orders and splits the per-id outcome into two lists. Ids whose
        /// reason is Success go to DeletedWorkOrderIds and all others to FailedWorkOrderIds. For
        /// example, outcome {5: Success, 6: any failure reason} yields deleted [5] and failed [6].
        /// </summary>
        [RequiresDBSession]
        public JsonResult DeleteWorkOrders(IdCollection ids)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    DeleteWorkOrdersOutcome outcome;
                    // The outcome maps each requested work order id to its
                    // DeleteWorkOrderFailureReason. The two queries below read its Key and Value.
                    helpDesk.DeleteWorkOrders(DatabaseSession, ids, out outcome);

                    return JsonSuccessResult(new
                    {
                        DeletedWorkOrderIds = from o in outcome where o.Value == DeleteWorkOrderFailureReason.Success select o.Key,
                        FailedWorkOrderIds = from o in outcome where o.Value != DeleteWorkOrderFailureReason.Success select o.Key
                    });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.DeleteWorkOrder);
            }
        }

        #endregion

        #region CopyWorkOrder

        /// <summary>
        /// Turns a copy result into the localized text shown to the user. Success and any result
        /// type not listed below yield an empty string.
        /// </summary>
        private string GetCopyWorkOrderErrorMessage(CopyWorkOrderResult copyWorkOrderResult)
        {
            string errorMessage = string.Empty;
            switch (copyWorkOrderResult.CopyWorkOrderResultType)
            {
                case CopyWorkOrderResultType.Success:
                    break;
                case CopyWorkOrderResultType.Unexpected:
                    errorMessage = Localizer.GetLabelLocalized(6352); // Work order(s) could not be copied because an unexpected exception occurred
                    break;
                case CopyWorkOrderResultType.SourceWorkOrderLocked:
                    // The label differs by the kind of work order that could not be unlocked:
                    // assignments get one text and all other work orders another. Both are
                    // formatted with the LockedBy value.
                    if (copyWorkOrderResult.UnlockableSourceWorkOrder is Assignment)
                        errorMessage = string.Format(Localizer.GetLabelLocalized(1376), copyWorkOrderResult.UnlockableSourceWorkOrder.LockedBy); // Assignment could not be copied because it is locked by 
                    else
                        errorMessage = string.Format(Localizer.GetLabelLocalized(1378), copyWorkOrderResult.UnlockableSourceWorkOrder.LockedBy); // Work order could not be copied because it is locked by 
                    break;
                case CopyWorkOrderResultType.WorkOrderMissing:
                    errorMessage = Localizer.GetLabelLocalized(4842); // Work order(s) could not be copied because the original work order could not be found
                    break;
                case CopyWorkOrderResultType.IncidentLocked:
                    // The parent incident is formatted as "#", then its id, a space, and its
                    // summary shortened by StringUtility.Shorten to 50 characters with "..."
                    // added. For example, incident 17 becomes "#17 " followed by the shortened
                    // summary. LockedBy fills the second placeholder.
                    errorMessage = string.Format(Localizer.GetLabelLocalized(1374), // Assignment could not be copied because its parent work order is locked
                        string.Concat("#", copyWorkOrderResult.UnlockableParentIncident.Id, " ", StringUtility.Shorten(copyWorkOrderResult.UnlockableParentIncident.Summary, 50, 1, "...")),
                        copyWorkOrderResult.UnlockableParentIncident.LockedBy);
                    break;
            }
            return errorMessage;
        }

        /// <summary>
        /// Makes numberOfCopies copies of work order id. The flags choose whether attachments and
        /// assignments are copied too. The reply lists the ids of the new work orders.
        /// </summary>
        [RequiresDBSession]
        public JsonResult CopyWorkOrder(int id, int numberOfCopies, bool copyAttachments, bool copyAssignments)
        {
            try
            {
                // This using assigns the result of Connect to the DatabaseSession property and
                // disposes it when the block ends. Every later use of the property in this request
                // sees that object.
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                using (DatabaseSession = DatabaseSession.Connect())
                {
                    IdCollection copiedWorkOrders;
                    CopyWorkOrderResult outcome;
                    if (!helpDesk.TryCopyWorkOrder(DatabaseSession, id, numberOfCopies, copyAssignments, copyAttachments, out copiedWorkOrders, out outcome))
                    {
                        // On failure the localized message from GetCopyWorkOrderErrorMessage
                        // becomes a plain Exception. The catch below then wraps it as a
                        // CopyWorkOrder JsonActionException, so the message reaches the client as
                        // the inner cause.
                        throw new Exception(GetCopyWorkOrderErrorMessage(outcome));
                    }
                    return JsonSuccessResult(new { CopiedWorkOrders = copiedWorkOrders });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.CopyWorkOrder);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Builds the printable field list that the mobile view of a work order shows. It loads the
        /// work order, applies skill routing to it in memory, reads the permission, and adds each
        /// field configured in the mobile configuration.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult GetWorkOrderProperties(int id)
        {
            try
            {
                MobileWorkOrderService mobileService = new MobileWorkOrderService(this);
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpdesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrder workOrder = helpdesk.GetWorkOrder(DatabaseSession, id);
                    // Skill routing runs before the fields are read, so any routed values already
                    // appear in the printed properties.
                    helpdesk.ExecuteSkillRoutingPolicy(DatabaseSession, workOrder);

                    WorkOrderPermission workOrderPermissions = helpdesk.GetWorkOrderPermission(DatabaseSession, workOrder.Id);
                    PrintWorkOrderData printWorkOrderData = new PrintWorkOrderData(ClientCredentials, workOrder, workOrderPermissions);
                    ArrayList viewWorkOrderFields = GetMobileConfiguration(false).ViewWorkOrderFields;

                    // Each configured field is dynamic and must expose key and isAuto. A field is
                    // added when isAuto is false, or when its value is not blank. For example,
                    // isAuto true with Value "" or "  " is skipped, while isAuto false with an
                    // empty value is still listed.
                    foreach (dynamic field in viewWorkOrderFields)
                    {
                        PrintRecordProperty printRecordProperty = mobileService.GetPrintRecordProperty(field.key, workOrder, false);
                        if (!field.isAuto || !string.IsNullOrWhiteSpace(printRecordProperty.Value))
                            printWorkOrderData.Add(printRecordProperty);
                    }

                    return JsonSuccessResult(printWorkOrderData);
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetWorkOrderProperties, id);
            }
        }

        /// <summary>
        /// Returns the addresses to prefill for a manual notification of this type. EmailRequestor
        /// uses the requestor's email and EmailTechnician the technician's email. Any other type,
        /// TextTechnician included, uses the technician's SMS email address.
        /// </summary>
        [Compress]
        [RequiresDBSession]
        public JsonResult GetNotificationProperties(int id, MessageType messageType)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpdesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrderDTO workOrderDTO = BuildWorkOrderDTO(DatabaseSession, helpdesk.GetWorkOrder(DatabaseSession, id), false, false);
                    string to = (messageType == MessageType.EmailRequestor ? workOrderDTO.RequestorEmailAddress : (messageType == MessageType.EmailTechnician ? workOrderDTO.TechnicianEmailAddress : workOrderDTO.TechnicianSmsEmailAddress));
                    // A text message gets no CC or BCC, so both are blank for TextTechnician.
                    // Every other type uses the work order's notification CC and BCC addresses.
                    string cc = (messageType == MessageType.TextTechnician ? string.Empty : workOrderDTO.NotificationCcAddress);
                    string bcc = (messageType == MessageType.TextTechnician ? string.Empty : workOrderDTO.NotificationBccAddress);
                    // Only a text message carries a length limit, taken from the technician's SMS
                    // settings. For every other type MaxLength is null in the JSON.
                    int? maxLength = (messageType == MessageType.TextTechnician ? (int?)(workOrderDTO.TechnicianSmsEmailMaxLength) : null);

                    return JsonSuccessResult(new { To = to, CC = cc, BCC = bcc, MaxLength = maxLength });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetNotificationProperties, id);
            }
        }

        #endregion

        #region Work Order

        /// <summary>
        /// Opens an existing work order for editing on a fresh DBSession, locking it unless
        /// lockWorkOrder is false. It stores a ConnectedWorkOrder under the DTO Guid. The client is
        /// expected to end the edit through SaveWorkOrder and UnlockWorkOrder with that Guid.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [Compress]
        public JsonResult OpenWorkOrder(int id, bool lockWorkOrder = true, bool includeNotes = false, bool includeRfc = false)
        {
            try
            {
                DBSession dbSession = DBSession.OpenNew(ClientCredentials);
                using (dbSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrder workOrder = helpDesk.GetWorkOrder(dbSession, id, lockWorkOrder);
                    // Templates and null results skip both policies. Every other work order gets
                    // skill routing. The lifecycle policy runs only when the loaded object has Id
                    // 0, meaning it has not been saved yet.
                    bool isWorkOrderTemplate = workOrder is WorkOrderTemplate;
                    if (!isWorkOrderTemplate && workOrder != null)
                    {
                        if (workOrder.Id == 0)
                            helpDesk.ExecuteWorkOrderLifecyclePolicy(dbSession, workOrder);
                        helpDesk.ExecuteSkillRoutingPolicy(dbSession, workOrder);
                    }

                    // includeNotes and includeRfc control whether the DTO carries the notes and
                    // request-for-change data. Permission is loaded only for saved work orders,
                    // inside BuildWorkOrderDTO.
                    WorkOrderDTO workOrderDTO = BuildWorkOrderDTO(dbSession, workOrder, includeNotes, includeRfc);
                    Service.StoreConnectedWorkOrder(workOrderDTO.Guid, new ConnectedWorkOrder(dbSession, workOrder));
                    return JsonSuccessResult(workOrderDTO);
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.OpenWorkOrder);
            }
        }

        /// <summary>
        /// Returns a read-only DTO of the work order, wrapped in a Work_Order_DTO property. Nothing
        /// is stored under its Guid, so the Handle*Changed and SaveWorkOrder actions cannot be used
        /// with it.
        /// </summary>
        [Compress]
        [RequiresDBSession]
        public JsonResult GetWorkOrder(int id)
        {
            try
            {
                using (DatabaseSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrder workOrder = helpDesk.GetWorkOrder(DatabaseSession, id);
                    WorkOrderDTO workOrderDto = BuildWorkOrderDTO(DatabaseSession, workOrder, false, false);
                    return JsonSuccessResult(new { Work_Order_DTO = workOrderDto });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetWorkOrder, id);
            }
        }

        /// <summary>
        /// Creates an unsaved incident for editing, with no parent work order, on its own
        /// DBSession, in the same way as NewAssignment.
        /// </summary>
        [Compress]
        public JsonResult NewWorkOrder(string summary, int? cmPolicyId)
        {
            try
            {
                DBSession dbSession = DBSession.OpenNew(ClientCredentials);
                using (dbSession.Connect())
                {
                    WorkOrder workOrder = BuildNewWorkOrder(dbSession, TechnicianInfo, null);
                    // The summary argument replaces the default summary only when it is neither
                    // null nor empty.
                    if (!string.IsNullOrEmpty(summary))
                        workOrder.Summary = summary;

                    WorkOrderDTO workOrderDTO = BuildWorkOrderDTO(dbSession, workOrder, false, false);
                    // The chosen change management policy id is kept on the DTO, not on the
                    // entity. SaveWorkOrder reads it back from the posted DTO when it persists a
                    // new work order.
                    workOrderDTO.ChangeManagementPolicyId = cmPolicyId;
                    Service.StoreConnectedWorkOrder(workOrderDTO.Guid, new ConnectedWorkOrder(dbSession, workOrder));
                    return JsonSuccessResult(workOrderDTO);
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.NewWorkOrder);
            }
        }

        /// <summary>
        /// Tells the client whether a change management policy would apply to the work order being
        /// edited, and if so names it. The answer is false with a null name in any of these cases:
        /// the feature is unlicensed, a policy id was already given, the work order is already
        /// change controlled, or TryGetPolicy finds nothing.
        /// </summary>
        public JsonResult CanApplyChangeManagementPolicy(Guid guid, int? cmPolicyId)
        {
            // Declared outside the try so the error can report the work order id. It stays 0 if
            // the lookup by Guid fails. It is also 0 for a work order that has never been saved,
            // and that 0 is what IsChangeControlled receives.
            int id = 0;
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;
                id = wo.Id;
                string policyName = null;
                bool applicable = false;
                if (IsItemLicensed(LicenseItemName.ChangeManagement) && !cmPolicyId.HasValue)
                {
                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(ClientCredentials))
                    using (dbSession.Connect())
                    {
                        bool isChangeControlled = changeManagement.IsChangeControlled(dbSession, id);
                        if (!isChangeControlled)
                        {
                            ChangeManagementPolicy policy;
                            if (changeManagement.TryGetPolicy(dbSession, wo, out policy))
                            {
                                policyName = policy.Name;
                                applicable = true;
                            }
                        }
                    }
                }
                return JsonSuccessResult(new { applicable = applicable, policyName = policyName });
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.CanApplyChangeManagementPolicy, id);
            }
        }

        /// <summary>
        /// Collects what the client needs to warn the user before changing a work order's status to
        /// newStatusId. The flags cover closing an open work order, reopening a closed one,
        /// assignments that closing would also close, locked work orders that block the change,
        /// pending requests for change, and the parent incident's state. Each value keeps its
        /// initial default when its case does not apply.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetWorkOrderStatusChangeCriteria(int workOrderId, int newStatusId)
        {
            try
            {
                bool isClosingOpenWorkOrder = false;
                bool isReopeningClosedWorkOrder = false;
                bool isRequestForChange = false;
                int numberOfAssignmentsToClose = 0;
                bool isParentBusinessRuleApplicable = false;
                bool parentWorkOrderIsClosed = false;
                bool canParentIncidentBeClosed = false;
                IdCollection workOrderAssignmentIds = new IdCollection();
                IdCollection lockedWorkOrderAssignmentIds = new IdCollection();
                List<string> workOrderAssignmentNames = new List<string>();
                List<string> lockedWorkOrderAssignmentNames = new List<string>();
                // Get new workOrderStatus
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                using (DatabaseSession.Connect())
                {
                    WorkOrderStatus newWorkOrderStatus = helpDesk.GetWorkOrderStatus(DatabaseSession, newStatusId);
                    // Id 0 is an unsaved work order. It has no stored status or children, so only
                    // the new status is checked.
                    if (workOrderId != 0)
                    {
                        WorkOrder originalWorkOrder = helpDesk.GetWorkOrder(DatabaseSession, workOrderId);
                        WorkOrderStatus originalWorkOrderStatus = originalWorkOrder.Status;
                        isClosingOpenWorkOrder = IsOpenWorkOrderBeingClosed(newWorkOrderStatus: newWorkOrderStatus, originalWorkOrderStatus: originalWorkOrderStatus);
                        isReopeningClosedWorkOrder = IsClosedWorkOrderBeingReopened(newWorkOrderStatus: newWorkOrderStatus, originalWorkOrderStatus: originalWorkOrderStatus);

                        // Every work order that is not an Incident is taken to be an Assignment.
                        // The cast below throws for any other type, and the catch reports that as
                        // a GetWorkOrderStatusChangeCriteria error.
                        if (originalWorkOrder is Incident)
                        {
                            // if work order is Incident and its status being changed to closed
                            if (isClosingOpenWorkOrder)
                            {
                                // Closing an incident affects its open assignments. Their ids,
                                // names and count are returned, and those whose permission says
                                // CanBeModified is false are returned as locked.
                                workOrderAssignmentIds = helpDesk.GetAllOpenAssignmentIds(workOrderId);
                                workOrderAssignmentNames = GetWorkOrderNames(DatabaseSession, workOrderAssignmentIds);
                                numberOfAssignmentsToClose = workOrderAssignmentIds.Count;
                                WorkOrderPermissionCollection workOrderPermissions = helpDesk.GetWorkOrderPermissions(DatabaseSession, workOrderAssignmentIds);
                                lockedWorkOrderAssignmentIds.AddRange(
                                    from p in workOrderPermissions
                                    where p.CanBeModified == false
                                    select p.Id);

                                lockedWorkOrderAssignmentNames = GetWorkOrderNames(DatabaseSession, lockedWorkOrderAssignmentIds);
                                // The pending request-for-change check on the incident runs only
                                // when change management is licensed.
                                if (IsItemLicensed(LicenseItemName.ChangeManagement))
                                {
                                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(ClientCredentials))
                                    {
                                        isRequestForChange = changeManagement.HasPendingRequestForChange(DatabaseSession, workOrderId);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Assignment assignment = (Assignment)originalWorkOrder;
                            // if work order is Assignment and its status being changed to closed
                            if (isClosingOpenWorkOrder)
                            {
                                // Reports whether this is the incident's last open assignment, so
                                // the client can offer to close the parent too. That choice comes
                                // back to SaveWorkOrder as closeParentIncident.
                                canParentIncidentBeClosed = helpDesk.IsLastOpenAssignment(DatabaseSession, assignment);

                                using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(ClientCredentials))
                                {
                                    isParentBusinessRuleApplicable = changeManagement.HasPendingRequestForChange(DatabaseSession, assignment.ParentIncidentId);
                                }

                                WorkOrderPermission parentIncidentPermission = helpDesk.GetWorkOrderPermission(DatabaseSession, assignment.ParentIncidentId);

                                if (!parentIncidentPermission.CanBeModified)
                                {
                                    // In this branch the locked list holds the parent incident's
                                    // id, not an assignment's. It is added only when the parent
                                    // cannot be modified, so the client can name the parent that
                                    // blocks the change.
                                    lockedWorkOrderAssignmentIds.Add(parentIncidentPermission.Id);
                                    lockedWorkOrderAssignmentNames = GetWorkOrderNames(DatabaseSession, lockedWorkOrderAssignmentIds);
                                }
                            }
                            // When an assignment is reopened, the client is told whether its
                            // parent incident is closed, because that decides how the reopen is
                            // presented or handled.
                            if (isReopeningClosedWorkOrder)
                            {
                                WorkOrder parentWorkOrder = helpDesk.GetWorkOrder(DatabaseSession, assignment.ParentIncidentId);
                                parentWorkOrderIsClosed = parentWorkOrder.Status.SystemStatus == WorkOrderSystemStatus.Closed;
                            }
                        }
                    }
                    else
                    {
                        // With no saved work order the original status is treated as open, so the
                        // change counts as closing whenever the new status has the Closed system
                        // status.
                        isClosingOpenWorkOrder = (newWorkOrderStatus.SystemStatus == WorkOrderSystemStatus.Closed);
                    }
                }

                return JsonSuccessResult(new
                {
                    IsClosingOpenWorkOrder = isClosingOpenWorkOrder,
                    IsReopeningClosedWorkOrder = isReopeningClosedWorkOrder,
                    IsRequestForChange = isRequestForChange,
                    NumberOfAssignmentsToClose = numberOfAssignmentsToClose,
                    IsParentBusinessRuleApplicable = isParentBusinessRuleApplicable,
                    CanParentIncidentBeClosed = canParentIncidentBeClosed,
                    ParentWorkOrderIsClosed = parentWorkOrderIsClosed,
                    WorkOrderAssignmentIds = workOrderAssignmentIds,
                    WorkOrderAssignmentNames = workOrderAssignmentNames,
                    LockedWorkOrderAssignmentIds = lockedWorkOrderAssignmentIds,
                    LockedWorkOrderAssignmentNames = lockedWorkOrderAssignmentNames
                });

            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetWorkOrderStatusChangeCriteria, workOrderId);
            }

        }

        /// <summary>
        /// Saves a work order being edited under a Guid. The client posts the DTO and the deleted,
        /// added and modified notes as JSON strings in form fields, plus optional
        /// closeParentIncident, includeNotes and includeRfc flags. ValidateInput(false) lets the
        /// posted text contain markup. The reply has the refreshed DTO, the ids of every work order
        /// the status change touched, status error messages, and the names of work orders that
        /// could not be locked.
        /// </summary>
        [ValidateInput(false)]
        [Compress]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult SaveWorkOrder()
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                WorkOrderDTO workOrderDTO = serializer.Deserialize<WorkOrderDTO>(this.Request["workOrderDTO"]);
                string deleteNoteIds = this.Request["deletedNoteIds"];
                string addedNotes = this.Request["addedNotes"];
                string modifiedNotes = this.Request["modifiedNotes"];

                // JavaScriptSerializer.Deserialize throws on null input, so deletedNoteIds,
                // addedNotes and modifiedNotes must each be posted, as an empty JSON array at
                // least. A missing field makes the save fail as a SaveWorkOrder error.
                IdCollection deletedNoteIds = serializer.Deserialize<IdCollection>(deleteNoteIds);

                IList<WorkOrderNoteDTO> addedWorkOrderNotes = serializer.Deserialize<IList<WorkOrderNoteDTO>>(addedNotes);
                IList<WorkOrderNoteDTO> modifiedWorkOrderNotes = serializer.Deserialize<IList<WorkOrderNoteDTO>>(modifiedNotes);
                bool closeParentIncident = GetRequestParam(Request, "closeParentIncident", false);
                bool includeNotes = GetRequestParam(Request, "includeNotes", false);
                bool includeRfc = GetRequestParam(Request, "includeRfc", false);
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(workOrderDTO.Guid);
                    WorkOrder workOrder = connectedWorkOrder.Object;
                    DBSession dbSession = connectedWorkOrder.DBSession;
                    using (dbSession.Connect())
                    {
                        // The target status is loaded before the DTO is applied.
                        // ChangeStatusOfWorkOrder compares it with the status the entity still
                        // has, and changes the status itself.
                        WorkOrderStatus newWorkOrderStatus = helpDesk.GetWorkOrderStatus(dbSession, workOrderDTO.StatusId);

                        // Copies the edited values onto the in-memory entity. The notes are
                        // handled next in this order: deletions, then additions, then
                        // modifications.
                        workOrderDTO.UpdateWorkOrder(dbSession, workOrder);

                        DeleteWorkOrderNotes(deletedNoteIds, workOrder);
                        AddWorkOrderNotes(dbSession, workOrder, addedWorkOrderNotes);
                        UpdateWorkOrderNotes(dbSession, workOrder, modifiedWorkOrderNotes);
                        workOrder.LastModifiedBy = new TechnicianInfo(ClientCredentials.FullName);
                        workOrder.LastModifiedDate = DateTime.Now;
                        IdCollection lockedWorkOrderIds = new IdCollection();
                        IdCollection updatedWorkOrderIds = new IdCollection();
                        Dictionary<int, HelpDeskErrorCode> workOrderStatusChangeErrorCodes = new Dictionary<int, HelpDeskErrorCode>();
                        // Used as the completion date only if the status change closes the work
                        // order. It is the user's entered completion date when there is one,
                        // otherwise the current time.
                        DateTime dateCompleted = workOrder.EnteredCompletionDate ?? DateTime.Now;
                        // Releases the edit lock before saving. The finally block below locks the
                        // work order again, after the save, if the user can still view it.
                        helpDesk.UnlockWorkOrder(dbSession, workOrder);
                        WorkOrderPermission permission;
                        try
                        {
                            dbSession.BeginAutoLogActivity((int)AutoLogActivityType.WorkOrderModification);
                            // Status errors are collected rather than thrown, because
                            // throwUnhandledExceptions is false. A refused status change therefore
                            // leaves the rest of the edit to be persisted and is reported in
                            // StatusErrors or LockedWorkOrderNames. This call runs inside the
                            // auto-log activity and before BeginTransaction is called.
                            ChangeStatusOfWorkOrder(dbSession, workOrder, newWorkOrderStatus, TechnicianInfo, null, dateCompleted, lockedWorkOrderIds, workOrderStatusChangeErrorCodes,
                                                closeParentIncident, updatedWorkOrderIds, false);
                            dbSession.BeginTransaction();
                            // Pending uploads held under the DTO Guid are applied to the entity's
                            // attachment collection inside the transaction, before the work order
                            // is persisted.
                            AttachmentService.ProcessAttachments(workOrder.Attachments, workOrderDTO.Guid);
                            if (IsItemLicensed(LicenseItemName.ChangeManagement))
                            {
                                // The chosen change management policy is passed to
                                // PersistWorkOrder only when the feature is licensed, a policy id
                                // was posted and the work order is new (Id 0). Licensed saves of
                                // existing work orders use the two-argument overload. Unlicensed
                                // saves pass a null policy.
                                if (workOrderDTO.ChangeManagementPolicyId.HasValue && workOrder.Id == 0)
                                    using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(ClientCredentials))
                                    {
                                        ChangeManagementPolicy cmPolicy = changeManagement.GetChangeManagementPolicy(dbSession, workOrderDTO.ChangeManagementPolicyId);
                                        helpDesk.PersistWorkOrder(dbSession, workOrder, cmPolicy);
                                    }
                                else
                                    helpDesk.PersistWorkOrder(dbSession, workOrder);
                            }
                            else
                            {
                                helpDesk.PersistWorkOrder(dbSession, workOrder, null);
                            }
                            dbSession.CommitTransaction();
                        }
                        catch
                        {
                            // Any failure between BeginAutoLogActivity and CommitTransaction rolls
                            // back through the base controller and rethrows. The outer catch then
                            // reports it as a SaveWorkOrder error.
                            RollbackTransaction(dbSession);
                            throw;
                        }
                        finally
                        {
                            // Runs on success and on failure alike: it closes the auto-log
                            // activity and reads the permission through a child session. It locks
                            // the work order again only when the user may still view it, so a user
                            // who lost access is left without a lock.
                            dbSession.EndAutoLogActivity();
                            permission = GetWorkOrderPermission(dbSession, helpDesk, workOrder.Id);
                            if (permission.CanBeViewed)
                            {
                                helpDesk.LockWorkOrder(dbSession, workOrder);
                            }
                        }

                        // Runs after commit so it uses the work order's final Id, which a new work
                        // order gets when it is persisted. It matches the saved attachments with
                        // what is pending under the DTO Guid.
                        AttachmentService.SynchronizeAttachments(workOrder.Attachments, BaseAttachmentType.WorkOrder, workOrder.Id, workOrderDTO.Guid);

                        // Refreshes the posted DTO in place from the saved entity and the newly
                        // read permission, so the client receives the server's values, including a
                        // new work order's id.
                        workOrderDTO.UpdateValuesAndPermissions(dbSession.Credentials, workOrder, permission, includeNotes, includeRfc);

                        List<string> workOrderStatusChangeErrorMessages = GetChangeWorkOrderStatusErrorMessages(dbSession, workOrderStatusChangeErrorCodes);
                        List<string> lockedWorkOrderNames = GetWorkOrderNames(dbSession, lockedWorkOrderIds);
                        return JsonSuccessResult(new { WorkOrderDTO = workOrderDTO, ModifiedWorkOrderIds = updatedWorkOrderIds, StatusErrors = workOrderStatusChangeErrorMessages, LockedWorkOrderNames = lockedWorkOrderNames });

                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.SaveWorkOrder);
            }
        }

        /// <summary>
        /// Reads the permission for workOrderId on a child session opened from dbSession, so the
        /// query does not run on the connection of the session that holds the edited work order.
        /// The child session is closed on every path, including when the query throws.
        /// </summary>
        private WorkOrderPermission GetWorkOrderPermission(DBSession dbSession, HelpDesk helpDesk, int workOrderId)
        {
            DBSession childDBSession = dbSession.OpenChild();
            try
            {
                // The variable is replaced by the object Connect returns. That object is disposed
                // by the using block and closed again by the finally block.
                using (childDBSession = childDBSession.Connect())
                {
                    WorkOrderPermission workOrderPermission = helpDesk.GetWorkOrderPermission(childDBSession, workOrderId);
                    return workOrderPermission;
                }
            }
            finally
            {
                childDBSession.Close();
            }
        }

        /// <summary>
        /// Wraps the entity in a WorkOrderDTO. A work order with Id 0 has no stored permission, so
        /// it gets a null one. workOrder must not be null, because its Id is read first.
        /// </summary>
        private WorkOrderDTO BuildWorkOrderDTO(DBSession dbSession, WorkOrder workOrder, bool includeNotes, bool includeRfc)
        {
            WorkOrderPermission permission = null;
            if (workOrder.Id != 0)
            {
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
                {
                    permission = helpDesk.GetWorkOrderPermission(dbSession, workOrder.Id);
                }
            }
            WorkOrderDTO workOrderDTO = new WorkOrderDTO(dbSession.Credentials, workOrder, permission, includeNotes, includeRfc);
            return workOrderDTO;
        }

        /// <summary>
        /// Applies each modified note DTO to the note with the same NoteId. The search looks in the
        /// issue description and technician notes first, then in the resolution notes, and never in
        /// the email message notes.
        /// </summary>
        private void UpdateWorkOrderNotes(DBSession dbSession, WorkOrder workOrder, IList<WorkOrderNoteDTO> modifiedNotes)
        {
            foreach (WorkOrderNoteDTO noteDto in modifiedNotes)
            {
                WorkOrderNoteCollection notes = workOrder.IssueDescriptionAndTechnicianNotes;
                // SingleOrDefault throws if two notes in the same collection share an id. That
                // throw fails the whole save.
                WorkOrderNote workOrderNote = notes.SingleOrDefault(n => n.Id == noteDto.NoteId);
                if (workOrderNote == null)
                {
                    ResolutionWorkOrderNoteCollection resolutionNotes = workOrder.ResolutionNotes;
                    workOrderNote = resolutionNotes.SingleOrDefault(n => n.Id == noteDto.NoteId);
                }

                if (workOrderNote != null)
                {
                    noteDto.UpdateWorkOrderNote(dbSession, workOrderNote, workOrder);
                }
                else
                {
                    // A note that cannot be found is logged and skipped. The rest of the save goes
                    // on without it.
                    Log.Error("Unable to update work order notes. WorkOrderNote [{0}] could not be found on WorkOrder [{1}]",
                        noteDto.NoteId, workOrder.Id);
                }
            }
        }

        /// <summary>
        /// Creates a note for each added DTO and files it in the collection for its type. The DTO's
        /// fields are copied onto the note only after it has been added to the work order.
        /// </summary>
        private void AddWorkOrderNotes(DBSession dbSession, WorkOrder workOrder, IEnumerable<WorkOrderNoteDTO> addedNotes)
        {
            WorkOrderNote newWorkOrderNote;
            foreach (WorkOrderNoteDTO workOrderNoteDTO in addedNotes)
            {
                WorkOrderNoteType noteType = workOrderNoteDTO.WorkOrderNoteTypeId;
                // Issue description and technician notes share one collection, and resolution
                // notes have their own. Any other type becomes an email message note, stamped as
                // sent manually now.
                if (noteType == WorkOrderNoteType.IssueDescription)
                {
                    newWorkOrderNote = new IssueDescriptionWorkOrderNote(workOrderNoteDTO.CreatedBy, workOrderNoteDTO.CreatedDate);
                    workOrder.IssueDescriptionAndTechnicianNotes.Add(newWorkOrderNote);
                }
                else if (noteType == WorkOrderNoteType.TechnicianNote)
                {
                    newWorkOrderNote = new TechnicianWorkOrderNote(workOrderNoteDTO.CreatedBy, workOrderNoteDTO.CreatedDate);
                    workOrder.IssueDescriptionAndTechnicianNotes.Add(newWorkOrderNote);
                }
                else if (noteType == WorkOrderNoteType.Resolution)
                {
                    newWorkOrderNote = new ResolutionWorkOrderNote(workOrderNoteDTO.CreatedBy, workOrderNoteDTO.CreatedDate);
                    workOrder.ResolutionNotes.Add((ResolutionWorkOrderNote)newWorkOrderNote);
                }
                else
                {
                    EmailMessageWorkOrderNote newEmailMessageWorkOrderNote =
                        new EmailMessageWorkOrderNote(workOrderNoteDTO.CreatedBy, workOrderNoteDTO.CreatedDate);
                    newEmailMessageWorkOrderNote.MessageNoteState = MessageNoteState.ManualSent;
                    newEmailMessageWorkOrderNote.MessageSentDate = DateTime.Now;
                    newWorkOrderNote = newEmailMessageWorkOrderNote;
                    workOrder.EmailMessageNotes.Add((EmailMessageWorkOrderNote)newWorkOrderNote);
                }
                workOrderNoteDTO.UpdateWorkOrderNote(dbSession, newWorkOrderNote, workOrder);
            }
        }

        /// <summary>
        /// Removes each listed note id from the issue description and technician notes, or, if it
        /// is not there, from the resolution notes. Ids found in neither, including email message
        /// note ids, are ignored.
        /// </summary>
        private static void DeleteWorkOrderNotes(IdCollection deletedNoteIds, WorkOrder workOrder)
        {
            foreach (int id in deletedNoteIds)
            {
                bool wasFound = false;
                foreach (WorkOrderNote note in workOrder.IssueDescriptionAndTechnicianNotes)
                {
                    if (note.Id == id)
                    {
                        workOrder.IssueDescriptionAndTechnicianNotes.Remove(note);
                        wasFound = true;
                        // Breaks right after Remove, so the enumeration does not continue over the
                        // collection it just changed. Only the first note with that id is removed.
                        break;
                    }
                }

                if (!wasFound)
                    foreach (ResolutionWorkOrderNote note in workOrder.ResolutionNotes)
                    {
                        if (note.Id == id)
                        {
                            workOrder.ResolutionNotes.Remove(note);
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// Ends an edit started under guid. It releases the work order's lock when the user can
        /// still view it and the lock was obtained. Whatever happens, it then removes the stored
        /// ConnectedWorkOrder and clears the attachments pending under the Guid.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult UnlockWorkOrder(Guid guid)
        {
            Exception exception = null;
            try
            {
                int workOrderId = Service.GetWorkOrder(guid).Id;
                // A work order that was never saved has Id 0 and holds no lock, so only the
                // cleanup in finally runs for it.
                if (workOrderId > 0)
                {
                    using (DBSession dbSession = DatabaseSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        WorkOrderPermission workOrderPermission = helpDesk.GetWorkOrderPermission(DatabaseSession, workOrderId);
                        if (workOrderPermission.CanBeViewed)
                        {
                            // Loads the work order again with locking requested. WasLocked tells
                            // whether the lock was obtained or is held, and only then is an unlock
                            // attempted. A refused unlock becomes an EntityUnlockError.
                            WorkOrder workOrder = helpDesk.GetWorkOrder(DatabaseSession, workOrderId, true);

                            if (workOrder.WasLocked && !helpDesk.UnlockWorkOrder(DatabaseSession, workOrder))
                            {
                                throw new HelpDeskException(DataAccessErrorCode.EntityUnlockError, "WorkOrder", workOrder.Id);
                            }
                        }
                    }
                }
                return JsonSuccessResult();
            }
            catch (Exception ex)
            {
                // The wrapped error is remembered before it is thrown, so the finally block can
                // tell whether another exception is already on its way out.
                exception = new JsonActionException(ex, HelpDeskWebErrorCode.UnlockWorkOrder, guid);
                throw exception;
            }
            finally
            {

                // Cleanup runs even when the unlock failed, so the stored entry and its pending
                // attachments do not outlive the edit.
                try
                {
                    Service.RemoveConnectedWorkOrder(guid);
                    AttachmentService.ClearPendingAttachments(guid, BaseAttachmentType.WorkOrder);

                }
                catch (Exception exc)
                {

                    JsonActionException jsonActionException = new JsonActionException(exc, HelpDeskWebErrorCode.ClearPendingAttachments, guid);
                    // An exception thrown from finally would replace the one already propagating.
                    // So a cleanup failure is thrown only when the main path succeeded, and is
                    // logged otherwise.
                    if (exception == null)
                        throw jsonActionException;
                    else
                        Log.Error(jsonActionException);

                }
            }
        }

        /// <summary>
        /// Returns the help desk's HTML preview of a work order. Because the result is content
        /// rather than JSON, errors are turned into an HTML error report instead of being thrown. A
        /// JsonActionException from inside is rendered as it is, and any other exception is first
        /// wrapped with the work order id.
        /// </summary>
        [Compress]
        [RequiresDBSession]
        public ContentResult GetWorkOrderPreview(int id)
        {
            string html;
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    html = helpDesk.GetWorkOrderPreview(DatabaseSession, id);
                }
            }
            catch (JsonActionException exception)
            {
                html = BuildErrorHtmlReport(exception);
            }
            catch (Exception exception)
            {
                html = BuildErrorHtmlReport(new JsonActionException(exception, HelpDeskWebErrorCode.GetWorkOrderPreview, id));
            }
            return Content(html);
        }

        /// <summary>
        /// Checks whether the user may open work order id and returns an empty success when
        /// allowed. A NotFound reason becomes FindWorkOrder, InsufficientRights becomes
        /// InsufficientRights with the id, and any other reason becomes UnknownError. This action
        /// has no catch, so failures of the check itself are not wrapped.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult VerifyOpenWorkOrderAction(int id)
        {
            using (DBSession dbSession = DatabaseSession.Connect())
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            {
                OpenWorkOrderFailureReason failureReason = default(OpenWorkOrderFailureReason);
                if (!helpDesk.VerifyOpenWorkOrderAction(dbSession, id, ref failureReason))
                {
                    switch (failureReason)
                    {
                        case OpenWorkOrderFailureReason.NotFound:
                            throw new JsonActionException(null, HelpDeskWebErrorCode.FindWorkOrder);
                        case OpenWorkOrderFailureReason.InsufficientRights:
                            throw new JsonActionException(null, HelpDeskWebErrorCode.InsufficientRights, id);
                        default:
                            throw new JsonActionException(null, ErrorCode.UnknownError, id);
                    }
                }
                return JsonSuccessResult();
            }
        }

        /// <summary>
        /// Returns the newest note of the work order, shortened for a preview, with a localized
        /// type label, its date and its author. A work order with no notes returns only an empty
        /// Note, with no other properties.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult GetWorkOrderPreviewNote(int id)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrderNoteInfo workOrderNote = helpDesk.FindLastWorkOrderNote(dbSession, id);
                    if (workOrderNote != null)
                    {
                        string note = StringUtility.Shorten(workOrderNote.Text, 500, 5, "..."); // limit to 500 chars with at least 5 chars on the right
                        string noteType;
                        // IssueDescription and Resolution each have their own label. Every other
                        // note type, technician and email notes included, shares the third label.
                        switch (workOrderNote.WorkOrderNoteType)
                        {
                            case WorkOrderNoteType.IssueDescription:
                                noteType = Localizer.GetLabelLocalized(7782);
                                break;
                            case WorkOrderNoteType.Resolution:
                                noteType = Localizer.GetLabelLocalized(7784);
                                break;
                            default:
                                noteType = Localizer.GetLabelLocalized(7787);
                                break;
                        }
                        return JsonSuccessResult(new { Note = note, NoteType = noteType, NoteCreationDate = workOrderNote.CreatedDate, NoteCreatedBy = workOrderNote.CreatedBy });
                    }
                    else
                    {
                        return JsonSuccessResult(new { Note = string.Empty });
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetWorkOrderPreviewNote, id);
            }
        }

        /// <summary>
        /// Returns the user as a one-element array of UserDTO.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        public JsonResult GetUser(int id)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    User user = administration.GetUser(DatabaseSession, id, false);
                    return JsonSuccessResult(new[] { new UserDTO(user) });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetUser, id);
            }
        }

        #endregion

        #region Asset

        /// <summary>
        /// Flattens the asset attached to a work order into JSON. A missing Location, Department or
        /// DepartmentNumber gives a null value in that property rather than an error.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetAssetInfo(int id)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrderAssetInfo assetInfo = helpDesk.GetWorkOrderAssetInfo(DatabaseSession, id);
                    return JsonSuccessResult(new { Id = assetInfo.Id, Name = assetInfo.Name, AssetTag = assetInfo.Identifier, AssetType = assetInfo.LocalizedAssetTypeName, Location = assetInfo.Location == null ? null : assetInfo.Location.Name, Department = assetInfo.Department == null ? null : assetInfo.Department.Name, DepartmentNumber = assetInfo.DepartmentNumber == null ? null : assetInfo.DepartmentNumber.Number, Manufacturer = assetInfo.Manufacturer, Model = assetInfo.Model, Custom1 = assetInfo.Custom1, Custom2 = assetInfo.Custom2, Graphic = assetInfo.Graphic });
                }
            }
            catch (ObjectNotFoundException)
            {
                // Ignore... this could happen when the asset entity has been deleted.
                return JsonSuccessResult(new { Id = id });
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetAssetInfo, id);
            }
        }

        /// <summary>
        /// Returns the user's picture from the user repository. Any failure is logged and the
        /// default user graphic is returned instead, so an error never reaches the client.
        /// </summary>
        [RequiresDBSession]
        public ImageResult GetUserImage(int userId)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    User user = administration.GetUser(DatabaseSession, userId);
                    byte[] image = administration.GetFileAttachment(UserRepositoryName, user.Id, user.ImagePath);
                    string contentType = ImageResult.MimeType(user.ImagePath);
                    return new ImageResult(image, contentType);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Cannot retrieve graphic for asset {0}.", userId);
            }
            return new ImageResult("~/Content/images/default-user-graphic.jpg", "image/jpeg");
        }

        /// <summary>
        /// Resolves the asset's graphic path through the help desk, then loads the file from the
        /// asset repository by asset id. Any failure is logged and the default asset image is
        /// returned.
        /// </summary>
        [RequiresDBSession]
        public ImageResult GetAssetImage(int assetId)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                {
                    WorkOrderAssetInfo assetInfo;
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                        assetInfo = helpDesk.GetWorkOrderAssetInfo(DatabaseSession, assetId);

                    using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                    {
                        byte[] image = administration.GetFileAttachment(AssetRepositoryName, assetInfo.Id, assetInfo.Graphic);
                        string contentType = ImageResult.MimeType(assetInfo.Graphic);
                        return new ImageResult(image, contentType);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Cannot retrieve graphic for asset {0}.", assetId);
            }
            return new ImageResult("~/Content/images/DefaultAssetImage.jpg", "image/jpeg");
        }

        /// <summary>
        /// Returns the display name of the asset in the POSTed assetId, which defaults to 0 when it
        /// is absent.
        /// </summary>
        [RequiresDBSession]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult GetAssetName()
        {
            int assetId = GetRequestParam(Request, "assetId", 0);

            try
            {
                using (DatabaseSession.Connect())
                using (TrackIt.Business.Inventory.Inventory inventory = TrackIt.Business.Inventory.InventoryFactory.GetInstance(ClientCredentials))
                {
                    AssetInfo assetInfo = inventory.GetAssetInfo(DatabaseSession, assetId);
                    // Falls back to the asset's identifier when the name is null or empty.
                    return JsonSuccessResult(string.IsNullOrEmpty(assetInfo.Name) ? assetInfo.Identifier : assetInfo.Name);
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetAssetName, assetId);
            }
        }

        #endregion

        #region Status

        /// <summary>
        /// Reports whether the status with this id has the Closed system status. This action builds
        /// the help desk object from DatabaseSession.Credentials rather than ClientCredentials.
        /// </summary>
        [RequiresDBSession]
        public JsonResult IsWorkOrderStatusClosed(int statusId)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(DatabaseSession.Credentials))
                {
                    WorkOrderStatus status = helpDesk.GetWorkOrderStatus(DatabaseSession, statusId);
                    return JsonSuccessResult(new { IsClosed = (status.SystemStatus == WorkOrderSystemStatus.Closed) });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.IsWorkOrderStatusClosed, statusId);
            }
        }

        #endregion

        #region Message

        /// <summary>
        /// Records an email the user sent by hand as an email message note and saves it at once. It
        /// reads workOrderId, saveAsDefault and the note DTO as JSON strings from the request. With
        /// saveAsDefault the note's CC and BCC also become the work order's default notification
        /// addresses.
        /// </summary>
        [ValidateInput(false)]
        [Compress]
        [RequiresDBSession]
        public JsonResult SendMessage()
        {
            // Declared outside the try so the error can report it. It stays 0 if parsing
            // workOrderId fails.
            int workOrderId = 0;
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                workOrderId = serializer.Deserialize<int>(Request["workOrderId"]);
                bool saveAsDefault = serializer.Deserialize<bool>(Request["saveAsDefault"]);

                WorkOrderNoteDTO workOrderNoteDTO = serializer.Deserialize<WorkOrderNoteDTO>(Request["workOrderNoteDTO"]);

                using (DatabaseSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    // Loads the work order with locking requested. WasLocked below tells whether
                    // the lock was obtained.
                    WorkOrder workOrder = helpDesk.GetWorkOrder(DatabaseSession, workOrderId, true);
                    if (saveAsDefault)
                    {
                        workOrder.NotificationCcAddress = workOrderNoteDTO.CcAddress;
                        workOrder.NotificationBccAddress = workOrderNoteDTO.BccAddress;
                    }
                    EmailMessageWorkOrderNote emailMessageWorkOrderNote = new EmailMessageWorkOrderNote(workOrderNoteDTO.CreatedBy, workOrderNoteDTO.CreatedDate);
                    emailMessageWorkOrderNote.MessageNoteState = MessageNoteState.ManualSent;
                    emailMessageWorkOrderNote.MessageSentDate = DateTime.Now;

                    workOrderNoteDTO.UpdateWorkOrderNote(DatabaseSession, emailMessageWorkOrderNote, workOrder);
                    workOrder.EmailMessageNotes.Add(emailMessageWorkOrderNote);
                    // Releases the lock before the work order is persisted.
                    helpDesk.UnlockWorkOrder(DatabaseSession, workOrder);

                    try
                    {
                        // When the work order could not be locked, an AuthorizationException from
                        // persisting and an UpdateSecurityException from saving are swallowed and
                        // the call reports success. When the lock was obtained, either exception
                        // is rethrown and reported as a SendMessage error.
                        helpDesk.PersistWorkOrder(DatabaseSession, workOrder);
                    }
                    catch (AuthorizationException)
                    {
                        if (workOrder.WasLocked)
                            throw;
                    }

                    try
                    {
                        DatabaseSession.SaveChanges();
                    }
                    catch (UpdateSecurityException)
                    {
                        if (workOrder.WasLocked)
                            throw;
                    }

                    return JsonSuccessResult(new { workOrderId = workOrderId });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.SendMessage, workOrderId);
            }
        }

        /// <summary>
        /// Builds the header and template text of an email note for preview, from the posted note
        /// DTO and the work order. The note is created only in memory: it is not added to the work
        /// order and nothing is saved.
        /// </summary>
        [RequiresDBSession]
        [Compress]
        [ValidateInput(false)]
        public JsonResult BuildTemplateText()
        {
            try
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                int workOrderId = serializer.Deserialize<int>(Request["workOrderId"]);
                WorkOrderNoteDTO workOrderNoteDTO = serializer.Deserialize<WorkOrderNoteDTO>(Request["workOrderNoteDTO"]);

                using (DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    WorkOrder workOrder = helpDesk.GetWorkOrder(DatabaseSession, workOrderId);

                    EmailMessageWorkOrderNote emailMessageWorkOrderNote = new EmailMessageWorkOrderNote(workOrderNoteDTO.CreatedBy, workOrderNoteDTO.CreatedDate);
                    workOrderNoteDTO.UpdateWorkOrderNote(DatabaseSession, emailMessageWorkOrderNote, workOrder);
                    // Marked as not sent, because the preview only shows what a message would look
                    // like.
                    emailMessageWorkOrderNote.MessageNoteState = MessageNoteState.ManualNotSent;

                    return JsonSuccessResult(new { MessageHeader = WorkOrderNoteDTO.BuildSentMessageHeader(emailMessageWorkOrderNote), Notes = WorkOrderNoteDTO.GetTemplateText(emailMessageWorkOrderNote) });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.BuildMessagePreview);
            }
        }

        /// <summary>
        /// Loads the work order, asks change management whether it is change controlled (which also
        /// returns its RequestForChange), and lets messageBuilder compose the message. It then
        /// turns the message into a mailto link. Success is the return value of BuildMailToLink, so
        /// the client can tell when no usable link was produced.
        /// </summary>
        private JsonResult BuildMessage(int workOrderId, MessageBuilder messageBuilder)
        {
            using (DBSession dbSession = DatabaseSession.Connect())
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            {
                WorkOrder workOrder = helpDesk.GetWorkOrder(DatabaseSession, workOrderId);
                RequestForChange requestForChange;
                using (ChangeManagement changeManagement = ChangeManagementFactory.GetInstance(ClientCredentials))
                {
                    // Only the RequestForChange from the out parameter is used here. The returned
                    // flag is ignored.
                    changeManagement.IsChangeControlled(DatabaseSession, workOrderId, out requestForChange);
                    Message message = messageBuilder(dbSession, workOrder, requestForChange);
                    string link;
                    bool success = BuildMailToLink(Localizer.GetLabelLocalized(8475), message, out link);
                    return JsonSuccessResult(new { Link = link, Success = success });
                }
            }
        }

        [RequiresDBSession]
        public JsonResult BuildTechnicianEmailMessage(int workOrderId)
        {
            try
            {
                // Passes the notifier method as a MessageBuilder. The three Build*Message actions
                // differ only in this method and their error code.
                return BuildMessage(workOrderId, HelpDeskNotifier.BuildAssignedTechnicianManualEmailMessage);
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.BuildTechnicianEmailMessage);
            }
        }

        [RequiresDBSession]
        public JsonResult BuildTechnicianTextMessage(int workOrderId)
        {
            try
            {
                return BuildMessage(workOrderId, HelpDeskNotifier.BuildAssignedTechnicianManualTextMessage);
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.BuildTechnicianTextMessage);
            }
        }

        [RequiresDBSession]
        public JsonResult BuildRequestorEmailMessage(int workOrderId)
        {
            try
            {
                return BuildMessage(workOrderId, HelpDeskNotifier.BuildRequestorManualEmailMessage);
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.BuildRequestorEmailMessage);
            }
        }

        #endregion

        #region Audit Trail
        /// <summary>
        /// Returns the work order's audit trail as one item per moment and author, each with the
        /// formatted changes. The configuration tells FormatAuditTrailItems how each TABLE.COLUMN
        /// is shown: hidden, as a boolean, ignoring the old value, as an object reference, and so
        /// on. It is rebuilt on each call.
        /// </summary>
        [Compress]
        [RequiresDBSession]
        public JsonResult GetWorkOrderAuditTrail(int id)
        {
            AuditTrailConfiguration workOrderAuditTrailConfiguration =
                new AuditTrailConfiguration
                {
                    new AuditTrailItemConfiguration("TASKNOTE.WOID", AuditTrailDisplayMode.IssueDescription|AuditTrailDisplayMode.Resolution|AuditTrailDisplayMode.TechnicianNote),
                    new AuditTrailItemConfiguration("TASKNOTE.NOTETEXT", AuditTrailDisplayMode.IgnoreOld),
                    new AuditTrailItemConfiguration("TASKNOTE.ISPRIVATEFLAG", AuditTrailDisplayMode.Boolean),


                    new AuditTrailItemConfiguration("TASKS.WORKORDERTYPEID", AuditTrailDisplayMode.CustomFormat) { MetadataId = 6035, ActivityId = (int)AutoLogActivityType.WorkOrderModification },
                    new AuditTrailItemConfiguration("TASKS.ASSIGNMENTID", AuditTrailDisplayMode.AssignedTechnicianChanged|AuditTrailDisplayMode.AutoLog) { MetadataId = 6036, ActivityId = (int)AutoLogActivityType.WorkOrderModification },
                    new AuditTrailItemConfiguration("TASKS.ASSIGNMENTID", AuditTrailDisplayMode.AssignedTechnicianActivity|AuditTrailDisplayMode.AutoLog),
                    
                    new AuditTrailItemConfiguration("TASKS.WO_NUM", AuditTrailDisplayMode.Hidden),
                    new AuditTrailItemConfiguration("TASKS.WS_NUM", AuditTrailDisplayMode.Hidden),
                    new AuditTrailItemConfiguration("TASKS.POLICYPENDINGDUEALARMDATE", AuditTrailDisplayMode.Hidden),
                    new AuditTrailItemConfiguration("TASKS.POLICYOVERDUEALARMDATE", AuditTrailDisplayMode.Hidden),
                    new AuditTrailItemConfiguration("TASKS.USERID", AuditTrailDisplayMode.Hidden),
                    new AuditTrailItemConfiguration("CHANGEREQUEST.WOID", AuditTrailDisplayMode.Hidden),
                    new AuditTrailItemConfiguration("TASKS.PARENTWOID", AuditTrailDisplayMode.AppendId),
                    new AuditTrailItemConfiguration("TASKS.ATTACHMENTOWNERID", AuditTrailDisplayMode.ObjectReference),
                    new AuditTrailItemConfiguration("NOTIFICATIONREFERENCE.NOTIFICATIONMESSAGEID", AuditTrailDisplayMode.ObjectReference)
                };

            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    // retrieve all autolog entries
                    AutoLogEntryCollection autoLogEntries = helpDesk.GetAllWorkOrderAutoLogEntries(DatabaseSession, id);
                    // Groups by an anonymous key, which compares by value. Entries with equal
                    // CreatedTime and PrincipalName form one audit item. For example, three
                    // entries written at the same instant by the same principal become one item
                    // whose data formats all three.
                    var autoEntriesGroupedByDateAndPrincipal = autoLogEntries.GroupBy(entry => new { entry.CreatedTime, entry.PrincipalName });
                    IEnumerable<dynamic> autoLogItems = from g in autoEntriesGroupedByDateAndPrincipal select new { date = g.Key.CreatedTime, principal = g.Key.PrincipalName, data = FormatAuditTrailItems(g.ToList(), workOrderAuditTrailConfiguration) };
                    // Items whose formatted data is empty are dropped, so the client gets only
                    // moments that have something to show.
                    IEnumerable<dynamic> normalizedItems = from branch in autoLogItems where branch.data.Count > 0 select branch;

                    return JsonSuccessResult(normalizedItems.ToArray());
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetWorkOrderAuditTrail, id);
            }
        }

        #endregion

        #region Change notification events

        /// <summary>
        /// Changes the assigned technician of the work order being edited and returns the policy
        /// fields that follow from it, plus the technician's email and SMS details. Like the other
        /// Handle*Changed actions, it snapshots the fields with BeginEdit, lets the help desk
        /// recalculate the work order, copies the result back with SetPropertiesFromWorkOrder, and
        /// always calls EndEdit.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult HandleAssignedTechnicianChanged(Guid guid, string assignedTechnician)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;
                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    // An empty name clears the assigned technician.
                    TechnicianInfo newTechnicianInfo = string.IsNullOrEmpty(assignedTechnician) ? null : new TechnicianInfo(assignedTechnician);
                    wo.AssignedTechnician = newTechnicianInfo;
                    using (dbSession.Connect())
                    {
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                        {
                            helpDesk.HandleAssignedTechnicianChanged(dbSession, wo);
                            workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                            // Each handler also refreshes the name of the event policy and SLA now
                            // in effect, because the change may select a different one.
                            workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                        }

                        var jsonResult = GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames);

                        Technician technician = null;
                        using (Administration administration = AdministrationFactory.GetInstance(dbSession.Credentials))
                        {
                            try
                            {
                                // A technician name with no matching record is not an error here.
                                // technician stays null and the address fields come back empty.
                                technician = wo.AssignedTechnician == null ? null : administration.GetTechnicianByName(dbSession, wo.AssignedTechnician.Name);
                            }
                            catch (ObjectNotFoundException)
                            { }      // We have not found a technician by that name. Therefore, keep technician null here.
                        }

                        // Including the technician's email and sms addresses.
                        string emailAddress;
                        string associatedEmailAddress = (technician == null ? string.Empty : (technician.TryGetEmailAddress(out emailAddress) ? emailAddress : string.Empty));

                        string smsAddress = null;
                        // Starts at 160 and is passed by reference, so TryGetTextMessageAddress
                        // can replace it. With no technician, or no text address, the reply still
                        // carries 160 and an empty SMS address.
                        int maxAllowedLength = 160;
                        string associatedSmsAddress = (technician == null || !technician.TryGetTextMessageAddress(ref smsAddress, ref maxAllowedLength) ? string.Empty : smsAddress);

                        jsonResult.Add("TechnicianEmailAddress", associatedEmailAddress);
                        jsonResult.Add("TechnicianSmsEmailAddress", associatedSmsAddress);
                        jsonResult.Add("TechnicianSmsEmailMaxLength", maxAllowedLength);

                        return JsonSuccessResult(jsonResult);
                    }
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeTechnician);
            }
        }

        /// <summary>
        /// Sets the hours of the first invoice line item, then lets the help desk recalculate
        /// whatever depends on hours. The work order's invoice must have at least one line item.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleHoursChanged(Guid guid, double? hours)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.Invoice.LineItems[0].Hours = hours;

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleHoursChange(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeHours);
            }
        }

        /// <summary>
        /// Only writes the charge on the first invoice line item of the edited work order. No
        /// policy runs and no session is used, so nothing else is recalculated.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleChargeChanged(Guid guid, double? charge)
        {
            try
            {
                WorkOrder wo = Service.GetWorkOrder(guid);

                wo.Invoice.LineItems[0].Charge = charge;

                return JsonSuccessResult();
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeCharge);
            }
        }

        /// <summary>
        /// Only writes the requestor's phone number. An empty string becomes null through
        /// StringUtility.EmptyStringToNull, and no policy runs.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult HandleRequestorPhoneNumberChanged(Guid guid, string requestorPhoneNumber)
        {
            try
            {
                WorkOrder wo = Service.GetWorkOrder(guid);

                wo.Requestor.Phone.Number = StringUtility.EmptyStringToNull(requestorPhoneNumber);

                return JsonSuccessResult();
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeRequestorPhoneNumber);
            }
        }

        /// <summary>
        /// Replaces the requestor of the work order being edited and recalculates the dependent
        /// policy fields. Here the snapshot is taken after the requestor changes, inside the open
        /// connection.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleWorkOrderRequestorChanged(Guid guid, int? userId)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;
                using (dbSession.Connect())
                {
                    // A positive userId loads that user. A null, zero or negative id clears both
                    // the linked user and the requestor name.
                    if (userId.HasValue && userId.Value > 0)
                    {
                        using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                            wo.Requestor.User = administration.GetUser(dbSession, userId.Value);
                    }
                    else
                    {
                        wo.Requestor.User = null;
                        wo.Requestor.Name = null;
                    }

                    WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                    workOrderPolicyFields.BeginEdit();
                    try
                    {
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                        {
                            helpDesk.HandleWorkOrderRequestorChanged(dbSession, wo);
                            workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                            workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                        }

                        return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                    }
                    finally
                    {
                        workOrderPolicyFields.EndEdit();
                    }
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeRequestor);
            }
        }

        /// <summary>
        /// Sets the asset id, which may be null to clear it, then recalculates the dependent policy
        /// fields through the help desk.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleWorkOrderAssetChanged(Guid guid, int? assetId)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.AssetId = assetId;

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleWorkOrderAssetChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeAsset);
            }
        }

        /// <summary>
        /// An empty priority clears the priority. Otherwise the name is wrapped in a PriorityInfo
        /// before the help desk recalculates the dependent fields.
        /// </summary>
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandlePriorityChanged(Guid guid, string priority)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.Priority = string.IsNullOrEmpty(priority) ? null : new PriorityInfo(priority);

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();

                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandlePriorityChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangePriority);
            }
        }

        /// <summary>
        /// The type, subtype and category handlers each rebuild all three fields from their
        /// arguments and differ only in the help desk method they call. An empty type clears all
        /// three, whatever subtype and category hold.
        /// </summary>
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleTypeChanged(Guid guid, string type, string subtype, string category)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.Type = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(type);
                wo.SubType = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(subtype);
                wo.Category = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(category);

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleTypeChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeType);
            }
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult HandleSubTypeChanged(Guid guid, string type, string subtype, string category)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.Type = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(type);
                wo.SubType = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(subtype);
                wo.Category = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(category);

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleSubTypeChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeSubType);
            }
        }

        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult HandleCategoryChanged(Guid guid, string type, string subtype, string category)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.Type = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(type);
                wo.SubType = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(subtype);
                wo.Category = string.IsNullOrEmpty(type) ? null : new WorkOrderTypeInfo(category);

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleCategoryChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeCategory);
            }
        }

        /// <summary>
        /// Sets the location of the first invoice line item, where an empty string clears it, then
        /// recalculates the dependent fields.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        [ValidateInput(false)]
        public JsonResult HandleLocationChanged(Guid guid, string location)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                wo.Invoice.LineItems[0].Location = string.IsNullOrEmpty(location) ? null : new LocationInfo(location);

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);

                workOrderPolicyFields.BeginEdit();

                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleLocationChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }

            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeLocation);
            }
        }

        /// <summary>
        /// Sets a new department by name. Both full department and department number lists are
        /// loaded from the DAOs on every call and passed to the help desk handler along with the
        /// new value.
        /// </summary>
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleWorkOrderDepartmentChanged(Guid guid, string department)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();

                try
                {
                    using (dbSession.Connect())
                    {
                        DepartmentInfo departmentInfo = new DepartmentInfo(department);
                        DepartmentInfoCollection allDepartmentInfo = DepartmentDAO.Instance().GetAllInfos(dbSession);
                        DepartmentNumberInfoCollection allDepartmentNumberInfo = DepartmentNumberDAO.Instance().GetAllInfos(dbSession);
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                        {
                            helpDesk.HandleWorkOrderDepartmentChanged(dbSession, wo, departmentInfo, allDepartmentInfo, allDepartmentNumberInfo);
                            workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                            workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                        }
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }

            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeDepartment);
            }
        }

        /// <summary>
        /// The department-number counterpart of HandleWorkOrderDepartmentChanged, with the same two
        /// full lists loaded on each call.
        /// </summary>
        [ValidateInput(false)]
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleWorkOrderDepartmentNumberChanged(Guid guid, string departmentNumber)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    {
                        DepartmentNumberInfo departmentNumberInfo = new DepartmentNumberInfo(departmentNumber);
                        DepartmentInfoCollection allDepartmentInfo = DepartmentDAO.Instance().GetAllInfos(dbSession);
                        DepartmentNumberInfoCollection allDepartmentNumberInfo = DepartmentNumberDAO.Instance().GetAllInfos(dbSession);
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                        {
                            helpDesk.HandleWorkOrderDepartmentNumberChanged(dbSession, wo, departmentNumberInfo, allDepartmentInfo, allDepartmentNumberInfo);
                            workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                            workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                        }
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }

            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.DepartmentNumberChanged);
            }
        }

        /// <summary>
        /// Reads expectedCompletionDate from the request as a JSON string and deserializes it with
        /// JavaScriptSerializer, so it must use that serializer's date format. A JSON null clears
        /// the date.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult HandleExpectedCompletionDateChanged(Guid guid)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                string expectedCompletionDateString = GetRequestParam<string>(Request, "expectedCompletionDate");

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                DateTime? expectedCompletionDate = serializer.Deserialize<DateTime?>(expectedCompletionDateString);

                wo.ExpectedCompletionDate = expectedCompletionDate;

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleExpectedCompletionDateChanged(dbSession, wo);
                        workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);
                        workOrderPolicyFields.EventPolicyAndSlaName = helpDesk.GetEventPolicyAndSlaName(dbSession, wo);
                    }

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }

            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ChangeCompletionDate);
            }
        }

        /// <summary>
        /// Lets the help desk react to a billing change on an assignment and returns the resulting
        /// policy fields. Unlike the other handlers it does not refresh EventPolicyAndSlaName, and
        /// it copies the fields after the connection has closed. It carries no verb attribute.
        /// </summary>
        public JsonResult HandleAssignmentBillingChanged(Guid guid)
        {
            try
            {
                ConnectedWorkOrder connectedWorkOrder = Service.GetConnectedWorkOrder(guid);
                WorkOrder wo = connectedWorkOrder.Object;
                DBSession dbSession = connectedWorkOrder.DBSession;

                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(wo);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    using (dbSession.Connect())
                    using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    {
                        helpDesk.HandleAssignmentBillingChanged(dbSession, wo);
                    }

                    workOrderPolicyFields.SetPropertiesFromWorkOrder(wo);

                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.AssignmentBillingChanged);
            }
        }

        /// <summary>
        /// Applies the technician chosen by skill routing to the work order in memory, without a
        /// session, and returns the policy fields that changed with it.
        /// </summary>
        [AcceptVerbs(HttpVerbs.Post)]
        public JsonResult ApplySkillRoutingTechnician(Guid guid)
        {
            try
            {
                WorkOrder workOrder = Service.GetWorkOrder(guid);
                WorkOrderPolicyFields workOrderPolicyFields = new WorkOrderPolicyFields(workOrder);
                workOrderPolicyFields.BeginEdit();
                try
                {
                    workOrder.ApplySkillRoutingTechnician();
                    workOrderPolicyFields.SetPropertiesFromWorkOrder(workOrder);
                    return JsonSuccessResult(GetJsonUpdatedFields(workOrderPolicyFields, ExcludedWorkOrderPolicyFieldNames));
                }
                finally
                {
                    workOrderPolicyFields.EndEdit();
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.ApplySkillRoutingTechnician);
            }
        }

        /// <summary>
        /// True when the incident has at least one assignment, judged by a count greater than 0.
        /// Failures reuse the AssignToIncident error code.
        /// </summary>
        [RequiresDBSession]
        public JsonResult HasAssignments(int incidentId)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
                    return JsonSuccessResult(new { Result = helpDesk.GetAssignmentsCount(DatabaseSession, incidentId) > 0 });
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.AssignToIncident);
            }
        }

        #endregion

        #region Security

        [RequiresDBSession]
        public JsonResult CheckAccessToTechnician(string technician)
        {
            try
            {
                using (Administration administration = AdministrationFactory.GetInstance(ClientCredentials))
                {
                    // An empty name is passed as null.
                    bool hasAccess = administration.CheckAccessToTechnician(string.IsNullOrEmpty(technician) ? null : new TechnicianInfo(technician));
                    return JsonSuccessResult(new { Result = hasAccess });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.CheckAccessToTechnician);
            }
        }

        #endregion

        /// <summary>
        /// Renders the work orders listed in the "ids" request value (a JSON array) through the
        /// HD_wo.rpt report, filtered on TASKS.WOID and embedded as a PDF in HTML. On failure an
        /// HTML error report is returned that includes the ids, which are null if decoding failed.
        /// </summary>
        public ContentResult PrintWorkOrder()
        {
            string html;
            IdCollection ids = null;
            try
            {
                ids = Json.Decode<IdCollection>(GetRequestParam<string>(Request, "ids"));
                ReportControllerService reportControllerService = new ReportControllerService(this);
                html = reportControllerService.CreateEmbeddedPdfReport("HD_wo.rpt", "TASKS.WOID", ids);
            }
            catch (Exception exception)
            {
                html = BuildErrorHtmlReport(exception, HelpDeskWebErrorCode.PrintWorkOrder, ids);
            }
            return Content(html);
        }

        #region New Send Notification Logic

        /// <summary>
        /// Tells the client whether the manual notification template for this recipient type
        /// includes attachments by default.
        /// </summary>
        [RequiresDBSession]
        public JsonResult GetIncludeAttachmentsFlagFromTemplate(RecipientType recipientType)
        {
            try
            {
                using (DBSession dbSession = DatabaseSession.Connect())
                using (HelpDesk helpdesk = HelpDeskFactory.GetInstance(ClientCredentials))
                {
                    MessageNotificationTemplate template = helpdesk.GetManualNotificationTemplate (dbSession, recipientType);
                    return JsonSuccessResult(new { ShouldIncludeAttachments = template.ShouldIncludeAttachments });
                }
            }
            catch (Exception exception)
            {
                throw new JsonActionException(exception, HelpDeskWebErrorCode.GetIncludeAttachmentsFlagFromTemplate);
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Builds an unsaved work order with defaults. A positive parentWorkOrderId yields an
        /// assignment under that parent; otherwise the result is a new incident. The caller's
        /// session is used for every lookup.
        /// </summary>
        private WorkOrder BuildNewWorkOrder(DBSession dbSession, TechnicianInfo technicianInfo, int? parentWorkOrderId)
        {
            WorkOrder workOrder = null;
            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            {
                if (parentWorkOrderId.HasValue && parentWorkOrderId.Value > 0)
                {
                    // The parent is loaded with locking requested. A parent that cannot be locked
                    // is one being edited by someone else, so adding an assignment is refused with
                    // its summary and LockedBy in the error.
                    WorkOrder parentWorkOrder = helpDesk.GetWorkOrder(dbSession, (int)parentWorkOrderId, true);
                    if (parentWorkOrder.WasLocked)
                    {
                        workOrder = helpDesk.BuildAssignment(parentWorkOrder as Incident);
                        // The parent lock is released again, unless this user already held it
                        // before this call. That keeps the lock of an edit the user has open on
                        // the parent.
                        if (!parentWorkOrder.WasAlreadyLockedBySelf)
                            helpDesk.UnlockWorkOrder(dbSession, parentWorkOrder);
                    }
                    else
                        throw new JsonActionException(null, HelpDeskWebErrorCode.AddAssignmentToLockedWorkOrder, parentWorkOrder.Summary, parentWorkOrder.LockedBy);
                }
                else
                    workOrder = new Incident();

                // BuildWorkOrder returns the work order to use from here on. The steps below
                // depend on that order: default status, then lifecycle policy, then expected date,
                // then skill routing.
                workOrder = helpDesk.BuildWorkOrder(workOrder, technicianInfo, true);

                // Set the work order status to the default (open)
                if (workOrder.Status == null)
                    workOrder.Status = helpDesk.GetWorkOrderStatus(dbSession, WorkOrderStatusIdOpen);

                // Set the work order enterted status meta data field
                helpDesk.ExecuteWorkOrderLifecyclePolicy(dbSession, workOrder);

                // Default requirement date if applicable
                if (HasDefaultValue(1252))
                {
                    if (workOrder.ExpectedCompletionDate == null)
                        workOrder.ExpectedCompletionDate = DateTime.Now;
                }

                helpDesk.ExecuteSkillRoutingPolicy(dbSession, workOrder);
            }
            return workOrder;
        }

        /// <summary>
        /// True only when the localized metadata exists and its DefaultValue is neither null nor
        /// empty. For example, a DefaultValue of "" gives false.
        /// </summary>
        private bool HasDefaultValue(int metadataId)
        {
            bool hasDefaultValue = false;
            LocalizedMetadata localizedMetadata = Localizer.GetLocalizedMetadata(metadataId);
            if (localizedMetadata != null && localizedMetadata.Metadata.DefaultValue != null && localizedMetadata.Metadata.DefaultValue != String.Empty)
                hasDefaultValue = true;
            return hasDefaultValue;
        }

        /// <summary>
        /// Returns the full User behind a requestor info. A null info, or an id of 0 or less, gives
        /// null without a lookup.
        /// </summary>
        private User ConvertUserWithInvoiceInfoToUser(DBSession dbSession, UserWithInvoiceInfo requestorUserWithInvoiceInfo)
        {
            User user = null;
            if (requestorUserWithInvoiceInfo != null && requestorUserWithInvoiceInfo.Id > 0)
            {
                using (Administration administration = AdministrationFactory.GetInstance(dbSession.Credentials))
                {
                    user = administration.GetUser(dbSession, requestorUserWithInvoiceInfo.Id);
                }
            }
            return user;
        }

        /// <summary>
        /// A null original status counts as open. For example: null to Closed gives true, Open to
        /// Closed gives true, Closed to Closed gives false, and Open to Open gives false.
        /// </summary>
        private bool IsOpenWorkOrderBeingClosed(WorkOrderStatus newWorkOrderStatus, WorkOrderStatus originalWorkOrderStatus)
        {
            bool isWorkOrderOpen = (originalWorkOrderStatus == null || originalWorkOrderStatus.SystemStatus != WorkOrderSystemStatus.Closed);
            bool isWorkOrderBeingClosed = (newWorkOrderStatus.SystemStatus == WorkOrderSystemStatus.Closed);

            if (isWorkOrderOpen)
                return isWorkOrderBeingClosed;

            return false;
        }

        /// <summary>
        /// Requires a non-null original status whose system status is Closed, and a new status
        /// whose system status is Open. For example: Closed to Open gives true, null to Open gives
        /// false, Closed to Closed gives false.
        /// </summary>
        private bool IsClosedWorkOrderBeingReopened(WorkOrderStatus newWorkOrderStatus, WorkOrderStatus originalWorkOrderStatus)
        {
            bool isWorkOrderClosed = (originalWorkOrderStatus != null && originalWorkOrderStatus.SystemStatus == WorkOrderSystemStatus.Closed);
            bool isWorkOrderBeingOpened = (newWorkOrderStatus.SystemStatus == WorkOrderSystemStatus.Open);

            if (isWorkOrderClosed)
                return isWorkOrderBeingOpened;

            return false;
        }

        /// <summary>
        /// Moves workOrder to newWorkOrderStatus through the help desk when the != comparison says
        /// the status differs; otherwise it does nothing. Every touched id is added to
        /// updatedWorkOrderIds. Status errors are routed through
        /// HandleWorkOrderStatusChangeException and rethrown only when throwUnhandledExceptions is
        /// true. Other exceptions always propagate.
        /// </summary>
        private void ChangeStatusOfWorkOrder(DBSession dbSession, WorkOrder workOrder, WorkOrderStatus newWorkOrderStatus, TechnicianInfo technicianInfo, WorkOrderNote workOrderNote, DateTime dateCompleted,
            IdCollection lockedWorkOrderIds, Dictionary<int, HelpDeskErrorCode> workOrderStatusChangeErrorCodes, bool closeParentIncident, IdCollection updatedWorkOrderIds, bool throwUnhandledExceptions)
        {
            if (workOrder.Status != newWorkOrderStatus)
            {
                try
                {
                    bool isBeingClosed = IsOpenWorkOrderBeingClosed(newWorkOrderStatus: newWorkOrderStatus, originalWorkOrderStatus: workOrder.Status);
                    try
                    {
                        using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(dbSession.Credentials))
                        {
                            if (isBeingClosed)
                            {
                                if (workOrder is Assignment)
                                {
                                    Assignment assignment = (Assignment)workOrder;
                                    // The assignment's id is recorded, and so is its parent
                                    // incident's id when closeParentIncident asks for the parent
                                    // to be closed along with it.
                                    helpDesk.CloseAssignment(dbSession, assignment, newWorkOrderStatus, dateCompleted, technicianInfo, workOrderNote, closeParentIncident);
                                    updatedWorkOrderIds.Add(assignment.Id);
                                    if (closeParentIncident)
                                        updatedWorkOrderIds.Add(assignment.ParentIncidentId);
                                }
                                else
                                {
                                    Incident incident = (Incident)workOrder;
                                    // Open assignments are read before CloseIncident runs, so the
                                    // ids returned are those that were open at the moment the
                                    // incident was closed.
                                    AssignmentCollection openAssignments = helpDesk.FindOpenAssignments(dbSession, incident.Id);
                                    helpDesk.CloseIncident(dbSession, incident, newWorkOrderStatus, dateCompleted, technicianInfo, workOrderNote);
                                    updatedWorkOrderIds.Add(incident.Id);
                                    updatedWorkOrderIds.AddRange(from a in openAssignments select a.Id);
                                }
                            }
                            else
                            {
                                // This path covers every change that is not closing an open work
                                // order. A completion date is passed only if the new status is
                                // itself Closed, for instance when moving between two closed
                                // statuses. Otherwise the date is null.
                                bool isClosed = (newWorkOrderStatus.SystemStatus == WorkOrderSystemStatus.Closed);
                                DateTime? completionDate = (isClosed ? dateCompleted : (DateTime?)null);
                                helpDesk.ChangeWorkOrderStatus(dbSession, workOrder, technicianInfo, newWorkOrderStatus, workOrderNote, completionDate);
                                updatedWorkOrderIds.Add(workOrder.Id);
                            }
                        }
                    }
                    finally
                    {
                        // The entity's status is updated even after a failure, with one exception:
                        // a close that recorded no id. For example, if CloseIncident throws before
                        // any id is added, the status stays as it was, while a failed change
                        // between open statuses still takes the new status.
                        if (!isBeingClosed || (updatedWorkOrderIds != null && updatedWorkOrderIds.Count > 0))
                        {
                            workOrder.Status = newWorkOrderStatus;
                        }
                    }
                }
                catch (WorkOrderStatusChangeException exception)
                {
                    HandleWorkOrderStatusChangeException(workOrder, exception, lockedWorkOrderIds, workOrderStatusChangeErrorCodes);
                    if (throwUnhandledExceptions)
                        throw;
                }
            }
        }

        /// <summary>
        /// Lock failures on an incident or assignment put the work order's id in
        /// lockedWorkOrderIds. Any other status error is stored by work order id with its code.
        /// Dictionary.Add throws if that id already has an entry.
        /// </summary>
        private void HandleWorkOrderStatusChangeException(WorkOrder workOrder, WorkOrderStatusChangeException exception, IdCollection lockedWorkOrderIds, Dictionary<int, HelpDeskErrorCode> workOrderStatusChangeErrorCodes)
        {
            if (exception.ErrorCode.Equals(HelpDeskErrorCode.IncidentCouldNotBeLockedError) || exception.ErrorCode.Equals(HelpDeskErrorCode.AssignmentCouldNotBeLockedError))
                lockedWorkOrderIds.Add(workOrder.Id);
            else
                workOrderStatusChangeErrorCodes.Add(workOrder.Id, (HelpDeskErrorCode)exception.ErrorCode);
        }

        /// <summary>
        /// Turns the collected status error codes into one localized message per work order. A null
        /// or empty map returns an empty list without calling the help desk. Messages follow the
        /// order of the infos that GetWorkOrderInfos returns.
        /// </summary>
        private List<string> GetChangeWorkOrderStatusErrorMessages(DBSession dbSession, Dictionary<int, HelpDeskErrorCode> workOrderStatusChangeErrorCodes)
        {
            List<string> errorMessages = new List<string>();
            if (workOrderStatusChangeErrorCodes == null || workOrderStatusChangeErrorCodes.Count == 0)
                return errorMessages;

            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            {
                IdCollection workOrderIds = new IdCollection(workOrderStatusChangeErrorCodes.Keys);
                WorkOrderInfoCollection workOrderInfos = helpDesk.GetWorkOrderInfos(dbSession, workOrderIds);
                foreach (WorkOrderInfo workOrderInfo in workOrderInfos)
                {
                    string workOrderNameAndErrorMessage = GetWorkOrderNameAndErrorMessage(workOrderStatusChangeErrorCodes[workOrderInfo.Id], workOrderInfo);
                    errorMessages.Add(workOrderNameAndErrorMessage);
                }
            }

            return errorMessages;
        }

        /// <summary>
        /// Returns the display name of each work order in workOrderIds, in the order of the infos
        /// returned. A null or empty collection gives an empty list without a lookup.
        /// </summary>
        private List<string> GetWorkOrderNames(DBSession dbSession, IdCollection workOrderIds)
        {
            List<string> workOrderNames = new List<string>();
            if (workOrderIds == null || workOrderIds.Count == 0)
                return workOrderNames;

            using (HelpDesk helpDesk = HelpDeskFactory.GetInstance(ClientCredentials))
            {
                WorkOrderInfoCollection workOrderInfos = helpDesk.GetWorkOrderInfos(dbSession, workOrderIds);
                foreach (WorkOrderInfo workOrderInfo in workOrderInfos)
                {
                    string workOrderName = GetWorkOrderNameFromWorkOrderInfo(workOrderInfo);
                    workOrderNames.Add(workOrderName);
                }
            }

            return workOrderNames;
        }

        /// <summary>
        /// Picks the label for the error code, then formats it with the work order name. For
        /// AssignmentCouldNotBeReopenedError the parent incident id fills the second placeholder,
        /// which requires the info to be an AssignmentInfo.
        /// </summary>
        private string GetWorkOrderNameAndErrorMessage(HelpDeskErrorCode errorCode, WorkOrderInfo workOrderInfo)
        {
            string message = "";

            int messageMetadataId;
            if (errorCode.Equals(HelpDeskErrorCode.AssignmentCouldNotBeReopenedError))
                messageMetadataId = AssignmentCouldNotBeReopenedErrorMetadataId;
            else if (errorCode.Equals(HelpDeskErrorCode.InvalidClosedWorkOrderStatusError))
                messageMetadataId = InvalidClosedWorkOrderStatusErrorMetadataId;
            else if (errorCode.Equals(HelpDeskErrorCode.InvalidOpenWorkOrderStatusError))
                messageMetadataId = InvalidOpenWorkOrderStatusErrorMetadataId;
            else
                messageMetadataId = UnknownErrorMetadataId;

            string workOrderName = GetWorkOrderNameFromWorkOrderInfo(workOrderInfo);

            string errorMessage = Localizer.GetLabelLocalized(messageMetadataId);

            if (errorCode.Equals(HelpDeskErrorCode.AssignmentCouldNotBeReopenedError))
                message = string.Format(errorMessage, workOrderName, ((AssignmentInfo)workOrderInfo).ParentIncidentId);
            else
                message = string.Format(errorMessage, workOrderName);

            return message;
        }

        private string GetWorkOrderNameFromWorkOrderInfo(WorkOrderInfo workOrderInfo)
        {
            // AssignmentInfo gets the assignment label. Every other info type gets the incident
            // label.
            string workOrderType = (workOrderInfo is AssignmentInfo ? Localizer.GetLabelLocalized(AssignmentMetadataId) : Localizer.GetLabelLocalized(IncidentMetadataId));
            // The format is "<type> #<id> <summary>", for example "Assignment #42 Printer jam".
            return string.Format("{0} #{1} {2}", workOrderType, workOrderInfo.Id, workOrderInfo.Summary);
        }

        #endregion
    }
}
