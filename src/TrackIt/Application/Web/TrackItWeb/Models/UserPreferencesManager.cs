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
        public static T Get<T>(int technicianId) where T : class
        {
            var db = DBSession.OpenNew(null);
            try
            {
                using (db.Connect())
                {
                    var stored = db.Get<TechnicianPreferences>(technicianId);
                    return stored == null || string.IsNullOrEmpty(stored.WebUserPreferences) ? null : JsonConvert.DeserializeObject<T>(stored.WebUserPreferences);
                }
            }
            finally
            {
                db.Close();
            }
        }

        /// <summary>
        /// Stores the technician's preferences, keeping the technician's other stored preferences.
        /// </summary>
        public static void Set<T>(int technicianId, T preferences) where T : class
        {
            var db = DBSession.OpenNew(null);
            try
            {
                using (db.Connect())
                {
                    var stored = db.Get<TechnicianPreferences>(technicianId) ?? new TechnicianPreferences { Id = technicianId };
                    stored.WebUserPreferences = JsonConvert.SerializeObject(preferences);
                    db.Save(stored);
                }
            }
            finally
            {
                db.Close();
            }
        }
    }
}
