/*
 * A closed set of licence items: the class is sealed and its only constructor is private, so the
 * eleven static fields are the only values that can exist. With no Equals override, items compare
 * by reference, which holds because each name has a single shared instance.
 */
namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The items a licence may grant.
    /// </summary>
    public sealed class LicenseItemName
    {
        public static readonly LicenseItemName NamedUsers = new LicenseItemName("NamedUsers");

        public static readonly LicenseItemName ConcurrentUsers = new LicenseItemName("ConcurrentUsers");

        public static readonly LicenseItemName TieredWorkOrders = new LicenseItemName("TieredWorkOrders");

        public static readonly LicenseItemName Journal = new LicenseItemName("Journal");

        public static readonly LicenseItemName Attachments = new LicenseItemName("Attachments");

        public static readonly LicenseItemName ChangeManagement = new LicenseItemName("ChangeManagement");

        public static readonly LicenseItemName ScheduleAudits = new LicenseItemName("ScheduleAudits");

        public static readonly LicenseItemName KnowledgeBaseForTechnicians = new LicenseItemName("KnowledgeBaseForTechnicians");

        public static readonly LicenseItemName KnowledgeBaseSubscription = new LicenseItemName("KnowledgeBaseSubscription");

        public static readonly LicenseItemName SoftwareLicenseManagement = new LicenseItemName("SoftwareLicenseManagement");

        /// <summary>
        /// LicenseInfo reads this item to set IsOnlineDemo.
        /// </summary>
        public static readonly LicenseItemName TrackItOnlineDemo = new LicenseItemName("TrackItOnlineDemo");

        /// <summary>
        /// Being private, this keeps other code from adding items or making a second instance of an
        /// existing one.
        /// </summary>
        private LicenseItemName(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the item's name, as the client knows it.
        /// </summary>
        public string Name { get; private set; }
    }
}
