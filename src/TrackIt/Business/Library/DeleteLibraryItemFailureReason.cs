namespace TrackIt.Business.Library
{
    /// <summary>
    /// Why a library item was not deleted; None when it was.
    /// </summary>
    public enum DeleteLibraryItemFailureReason
    {
        None,
        NoModifyPermission,
        ObjectAlreadyLocked,
        InvalidStatus,
        NotFound
    }
}
