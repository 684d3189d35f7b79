using Newtonsoft.Json;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Application.Web.TrackItWeb.Models
{
    /// <summary>
    /// Reads and writes the web client's preferences of a technician in the database.
    /// </summary>
    public static class UserPreferencesManager
    {
        /// <summary>
        /// Gets the technician's stored preferences, or null when none were stored.
        /// </summary>
        public static WebUserPreferences Get(int technicianId)
        {
            var db = DBSession.OpenNew(null);
            try
            {
                using (db.Connect())
                {
                    var stored = db.Get<TechnicianPreferences>(technicianId);
                    return stored == null ? null : JsonConvert.DeserializeObject<WebUserPreferences>(stored.WebUserPreferences);
                }
            }
            finally
            {
                db.Close();
            }
        }

        public static void Set(int technicianId, WebUserPreferences preferences)
        {
            var db = DBSession.OpenNew(null);
            try
            {
                using (db.Connect())
                {
                    db.Save(new TechnicianPreferences { Id = technicianId, WebUserPreferences = JsonConvert.SerializeObject(preferences) });
                }
            }
            finally
            {
                db.Close();
            }
        }
    }
}
