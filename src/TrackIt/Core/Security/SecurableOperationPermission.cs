namespace TrackIt.Core.Security
{
    /// <summary>
    /// What is asked of a securable operation.
    /// </summary>
    public enum SecurableOperationPermission
    {
        Execute,
    }
}
