namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// Who a notification about a work order is addressed to.
    /// </summary>
    public enum RecipientType
    {
        Requestor = 0,
        Responder = 1,
        Approver = 2,
    }
}
