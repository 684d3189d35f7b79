namespace TrackIt.Core.Security
{
    /// <summary>
    /// What is asked of a securable operation.
    /// </summary>
    public enum SecurableOperationPermission
    {
        Execute,

        /// <summary>
        /// Another name for <see cref="Execute"/>: whether the operation may be carried out.
        /// </summary>
        IsExecuteEnabled = Execute,
    }
}
