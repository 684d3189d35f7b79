// Stand-in for System.DirectoryServices.AccountManagement (Windows domain sign-in); see
// PrincipalContext.cs.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The kind of store a principal context reaches.
    /// </summary>
    public enum ContextType
    {
        Domain,
    }
}
