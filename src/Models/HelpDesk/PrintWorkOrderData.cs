/*
 * Builds the print data for one work order. The base record gets the work order id, and the add,
 * modify and delete flags are worked out once in the constructor. Each flag checks the caller's
 * credentials against the matching help desk securable operation and, when a permission object is
 * given, also what the work order itself allows. The setters are private, so the flags stay fixed
 * after construction.
 */
using System;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Core.Security;
using TrackIt.Application.Web.Base.Models.Report;
using TrackIt.Business.HelpDesk;

namespace TrackIt.Application.Web.TrackItWeb.Models.HelpDesk
{
    /// <summary>
    /// The print data for the WorkOrder object.  Contains additional properties for the permissions of the object.
    /// </summary>
    public class PrintWorkOrderData : PrintRecordData
    {
        public Guid Guid { get; private set; }
        public bool IsAssignment { get; private set; }
        public bool PermitAdd { get; private set; }
        public bool PermitModify { get; private set; }
        public bool PermitDelete { get; private set; }
 
        public PrintWorkOrderData(SecurityCredentials credentials, WorkOrder workOrder, WorkOrderPermission permissions)
            : base(workOrder.Id)
        {
            // A new Guid is made for each instance, so two print data objects for the same work
            // order still carry different Guids.
            Guid = Guid.NewGuid();
            IsAssignment = workOrder.WorkOrderClassification == WorkOrderClassification.Assignment;
            SetPermissions(credentials, workOrder, permissions);
        }

        private void SetPermissions(SecurityCredentials credentials, WorkOrder workOrder, WorkOrderPermission permissions)
        {
            // With a permission object, delete and modify also need the work order itself to allow
            // them; without one, the credential check alone decides. Add never depends on the
            // permission object.
            if (permissions != null)
            {
                PermitDelete = permissions.CanBeDeleted && IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.DeleteWorkOrder);
                PermitModify = permissions.CanBeModified && IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.ModifyWorkOrder);
                PermitAdd = IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.AddWorkOrder);
            }
            else
            {
                PermitDelete = IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.DeleteWorkOrder);
                PermitModify = IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.ModifyWorkOrder);
                PermitAdd = IsAuthorizedForExecution(credentials, HelpDeskSecurableOperations.AddWorkOrder);
            }
        }

        /// <summary>
        /// Checks whether the credentials may execute the securable operation.
        /// </summary>
        protected bool IsAuthorizedForExecution(SecurityCredentials credentials, SecurableOperation securableOperation)
        {
            // Each call gets and disposes its own Security instance, so building one object runs
            // three separate authorization checks.
            using (Security security = SecurityFactory.GetInstance())
            {
                return security.IsAuthorized(credentials, securableOperation, SecurableOperationPermission.IsExecuteEnabled);
            }
        }
    }
}
