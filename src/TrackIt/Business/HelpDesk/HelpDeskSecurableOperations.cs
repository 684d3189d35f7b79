using TrackIt.Core.Security;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The operations of this part of the program a technician may be granted.
    /// </summary>
    public static class HelpDeskSecurableOperations
    {
        public static readonly SecurableOperation ViewWorkOrder = new SecurableOperation("HelpDesk", "ViewWorkOrder");

        public static readonly SecurableOperation AddWorkOrder = new SecurableOperation("HelpDesk", "AddWorkOrder");

        public static readonly SecurableOperation ModifyWorkOrder = new SecurableOperation("HelpDesk", "ModifyWorkOrder");

        public static readonly SecurableOperation DeleteWorkOrder = new SecurableOperation("HelpDesk", "DeleteWorkOrder");
    }
}
