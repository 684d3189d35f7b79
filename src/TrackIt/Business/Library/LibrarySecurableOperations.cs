using TrackIt.Core.Security;

namespace TrackIt.Business.Library
{
    /// <summary>
    /// The operations of this part of the program a technician may be granted.
    /// </summary>
    public static class LibrarySecurableOperations
    {
        public static readonly SecurableOperation View = new SecurableOperation("Library", "View");

        public static readonly SecurableOperation Add = new SecurableOperation("Library", "Add");

        public static readonly SecurableOperation Modify = new SecurableOperation("Library", "Modify");

        public static readonly SecurableOperation Delete = new SecurableOperation("Library", "Delete");
    }
}
