using TrackIt.Core.Security;

namespace TrackIt.Business.ChangeManagement
{
    /// <summary>
    /// The operations of this part of the program a technician may be granted.
    /// </summary>
    public static class ChangeManagementSecurableOperations
    {
        public static readonly SecurableOperation ReassignDecisionReviewer = new SecurableOperation("ChangeManagement", "ReassignDecisionReviewer");

        public static readonly SecurableOperation ViewRequestForChange = new SecurableOperation("ChangeManagement", "ViewRequestForChange");
    }
}
