namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// A reviewer's answer to a request for change.
    /// </summary>
    public enum DecisionStatusType
    {
        Pending = 1,
        Approved = 2,
        Rejected = 3,
    }
}
