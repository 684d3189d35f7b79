/*
 * Names the lists the entity cache keeps. Each value keys both its cached list and its refresh
 * flag, and Cache.Load picks by value which list to read.
 */
namespace TrackIt.Business.Cache
{
    /// <summary>
    /// The lists kept in the entity cache.
    /// </summary>
    public enum CachedEntityType
    {
        AssetTypeEntityType,
        AssetTypeInfoEntityType,
        ChangeManagementPolicyEntityType,
        DepartmentInfoEntityType,
        DepartmentNumberInfoEntityType,
        KnowledgeBaseTypeEntityType,
        LocationInfoEntityType,
        ProductTypeInfoEntityType,
        SolutionInfoEntityType,
        WorkOrderStatusInfoEntityType,
    }
}
