namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Why a work order cannot be opened.
    /// </summary>
    public enum OpenWorkOrderFailureReason
    {
        None,
        NotFound,
        InsufficientRights,
    }
}
