using TrackIt.Application.Web;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Gives each kind of attachment its repository: assets and their pictures share one, and
    /// each other kind of record has its own.
    /// </summary>
    public static class BaseAttachmentFactory
    {
        public static BaseAttachment GetBaseAttachment(BaseAttachmentType type)
        {
            switch (type)
            {
                case BaseAttachmentType.AssetAttachment:
                case BaseAttachmentType.Formal:
                case BaseAttachmentType.Other:
                    return new BaseAttachment(type, "AssetRepository");
                case BaseAttachmentType.WorkOrder:
                case BaseAttachmentType.WorkOrderAttachment:
                    return new BaseAttachment(type, "WorkOrderRepository");
                case BaseAttachmentType.SolutionAttachment:
                    return new BaseAttachment(type, "SolutionRepository");
                case BaseAttachmentType.PurchaseOrderAttachment:
                    return new BaseAttachment(type, "PurchaseOrderRepository");
                default:
                    return new BaseAttachment(type, "EmailRepository");
            }
        }
    }
}
