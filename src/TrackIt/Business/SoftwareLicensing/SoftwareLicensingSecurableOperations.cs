using TrackIt.Core.Security;

namespace TrackIt.Business.SoftwareLicensing
{
    /// <summary>
    /// The operations of this part of the program a technician may be granted.
    /// </summary>
    public static class SoftwareLicensingSecurableOperations
    {
        public static readonly SecurableOperation ModifyTitle = new SecurableOperation("SoftwareLicensing", "ModifyTitle");
    }
}
