using System.Web;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    /// <summary>
    /// Hands out negative ids for unsaved objects so they never clash with stored positive ids.
    /// </summary>
    public static class TemporaryIdGenerator
    {
        private static int LastGeneratedId = -1;

        public static int NextId
        {
            // Returns -1, then -2, and so on. The decrement is atomic.
            get { return System.Threading.Interlocked.Decrement(ref LastGeneratedId) + 1; }
        }
    }
}
