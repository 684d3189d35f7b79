namespace TrackIt.Business.Administration
{
    /// <summary>
    /// Invites an administrator once to the survey, when the settings name one.
    /// </summary>
    public class SurveyHandler
    {
        private readonly TechnicianPreferencesConfiguration _preferences;

        public SurveyHandler(string login, TechnicianPreferencesConfiguration preferences)
        {
            _preferences = preferences;
        }

        /// <summary>
        /// Gets whether there is a survey the technician was not yet invited to.
        /// </summary>
        public bool CanPromptForSurvey()
        {
            return !string.IsNullOrWhiteSpace(Administration.ConfigurationManager.SurveyUrl) && !_preferences.SurveyPrompted;
        }

        /// <summary>
        /// Gets the survey's address and records that the technician was invited.
        /// </summary>
        public string GetSurveyURL()
        {
            _preferences.SurveyPrompted = true;
            return Administration.ConfigurationManager.SurveyUrl;
        }
    }
}
