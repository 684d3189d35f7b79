namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The items a licence may grant.
    /// </summary>
    public enum LicenseItemName
    {
        NamedUsers,
        ConcurrentUsers,
        TieredWorkOrders,
        Journal,
        Attachments,
        ChangeManagement,
        ScheduleAudits,
        KnowledgeBaseForTechnicians,
        KnowledgeBaseSubscription,
        SoftwareLicenseManagement,
        TrackItOnlineDemo,
    }
}
