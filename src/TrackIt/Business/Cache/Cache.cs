using System;
using System.Linq;
using System.Collections.Concurrent;
using TrackIt.Business.Cache.Inventory;
using TrackIt.Core.Credential;
using TrackIt.Core.BOM;
using TrackIt.Core.BOM.HelpDesk;
using TrackIt.Core.DAO.Administration;
using TrackIt.Core.DAO.HelpDesk;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Cache
{
    /// <summary>
    /// Lists read often and changed seldom, kept in memory for the whole application. A list is
    /// read from the database on first use and again after its refresh flag was set.
    /// </summary>
    public class Cache : IDisposable
    {
        private static readonly ConcurrentDictionary<CachedEntityType, IBOMCollection> Entities = new ConcurrentDictionary<CachedEntityType, IBOMCollection>();
        private static readonly ConcurrentDictionary<CachedEntityType, bool> RefreshFlags = new ConcurrentDictionary<CachedEntityType, bool>();

        public Cache(SecurityCredentials credentials)
        {
            Credentials = credentials;
        }

        protected SecurityCredentials Credentials { get; private set; }

        /// <summary>
        /// Marks the list to be read again from the database on its next use, or clears the mark.
        /// </summary>
        public void SetRefreshCacheFlag(CachedEntityType entityType, bool refresh)
        {
            RefreshFlags[entityType] = refresh;
        }

        public IBOMCollection GetEntities(CachedEntityType entityType)
        {
            return GetEntities(entityType, Credentials);
        }

        /// <summary>
        /// Gets the cached list, reading it when it was never read or is marked for refresh.
        /// </summary>
        public IBOMCollection GetEntities(CachedEntityType entityType, SecurityCredentials credentials)
        {
            IBOMCollection entities;
            bool refresh;
            if (RefreshFlags.TryRemove(entityType, out refresh) && refresh || !Entities.TryGetValue(entityType, out entities))
            {
                var session = DBSession.OpenNew(credentials);
                try
                {
                    using (session.Connect())
                    {
                        entities = Load(session, entityType);
                    }
                }
                finally
                {
                    session.Close();
                }
                Entities[entityType] = entities;
            }
            return entities;
        }

        /// <summary>
        /// Reads a list from the database.
        /// </summary>
        private static IBOMCollection Load(DBSession session, CachedEntityType entityType)
        {
            switch (entityType)
            {
                case CachedEntityType.WorkOrderStatusInfoEntityType:
                    return new WorkOrderStatusInfoCollection(session.Query<WorkOrderStatus>().Select(s => s.ToWorkOrderStatusInfo()));
                case CachedEntityType.DepartmentInfoEntityType:
                    return DepartmentDAO.Instance().GetAllInfos(session);
                case CachedEntityType.DepartmentNumberInfoEntityType:
                    return DepartmentNumberDAO.Instance().GetAllInfos(session);
                case CachedEntityType.LocationInfoEntityType:
                    return LocationDAO.Instance().GetAllInfos(session);
                case CachedEntityType.AssetTypeEntityType:
                    return AssetTypeCache.LoadAssetTypes(session);
                case CachedEntityType.AssetTypeInfoEntityType:
                    return AssetTypeCache.LoadAssetTypeInfos(session);
                case CachedEntityType.ProductTypeInfoEntityType:
                    return AssetTypeCache.LoadProductTypes(session);
                case CachedEntityType.KnowledgeBaseTypeEntityType:
                    return KnowledgeBaseTypeDAO.Instance().GetAll(session);
                case CachedEntityType.SolutionInfoEntityType:
                    return SolutionDAO.Instance().GetAllInfos(session);
                default:
                    throw new NotSupportedException(string.Format("The entity cache cannot read {0}.", entityType));
            }
        }

        public void Dispose()
        {
        }
    }
}
