using System;
using System.Linq;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Administration
{
    /// <summary>
    /// The preferences of a technician kept in the database that are not the web client's own:
    /// whether the technician was already invited to the survey.
    /// </summary>
    public class TechnicianPreferencesConfiguration
    {
        public TechnicianPreferencesConfiguration(string login)
        {
            Login = login;
        }

        public string Login { get; private set; }

        /// <summary>
        /// Gets or sets whether the technician was invited to the survey; setting it stores it.
        /// </summary>
        public bool SurveyPrompted
        {
            get
            {
                var preferences = WithTechnician((db, technician) => db.Get<TechnicianPreferences>(technician.Id));
                return preferences != null && preferences.SurveyPrompted;
            }
            set
            {
                WithTechnician<object>((db, technician) =>
                {
                    var preferences = db.Get<TechnicianPreferences>(technician.Id) ?? new TechnicianPreferences { Id = technician.Id };
                    preferences.SurveyPrompted = value;
                    db.Save(preferences);
                    return null;
                });
            }
        }

        private T WithTechnician<T>(Func<DBSession, Technician, T> action) where T : class
        {
            var db = DBSession.OpenNew(null);
            try
            {
                using (db.Connect())
                {
                    var technician = Administration.FindTechnicianByLogin(db, Login);
                    return technician == null ? null : action(db, technician);
                }
            }
            finally
            {
                db.Close();
            }
        }
    }
}
