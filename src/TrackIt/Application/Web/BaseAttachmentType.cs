namespace TrackIt.Application.Web
{
    /// <summary>
    /// The kinds of record files are attached to; the value is stored with an attachment.
    /// </summary>
    public enum BaseAttachmentType
    {
        Other = 0,
        Formal = 1,
        AssetAttachment = 2,
        WorkOrder = 3,
        WorkOrderAttachment = 4,
        SolutionAttachment = 5,
        PurchaseOrderAttachment = 6,
        Email = 7,
    }
}
