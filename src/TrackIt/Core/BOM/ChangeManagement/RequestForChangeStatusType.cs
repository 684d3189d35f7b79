namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// Where a request for change stands.
    /// </summary>
    public enum RequestForChangeStatusType
    {
        Pending = 1,
        Approved = 2,
        Rejected = 3,
    }
}
