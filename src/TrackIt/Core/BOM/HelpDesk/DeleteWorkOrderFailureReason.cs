namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Why a work order was or was not deleted.
    /// </summary>
    public enum DeleteWorkOrderFailureReason
    {
        Success,
        NotFound,
        Locked,
        InsufficientRights,
    }
}
