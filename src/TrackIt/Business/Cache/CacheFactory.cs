/*
 * Creates entity cache handles. Every handle shares the same static lists, and the parameterless
 * form opens its database sessions with null credentials.
 */
using TrackIt.Core.Credential;

namespace TrackIt.Business.Cache
{
    /// <summary>
    /// Hands out the entity cache.
    /// </summary>
    public static class CacheFactory
    {
        public static Cache GetInstance()
        {
            return new Cache(null);
        }

        public static Cache GetInstance(SecurityCredentials credentials)
        {
            return new Cache(credentials);
        }
    }
}
