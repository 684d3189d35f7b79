using System;
using System.Linq;
using TrackIt.Core.BOM.ChangeManagement;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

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

        public void Dispose()
        {
        }
    }
}
