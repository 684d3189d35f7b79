using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A technician's preferences, stored under the technician's id.
    /// </summary>
    [Serializable]
    public class TechnicianPreferences : IBOMObject
    {
        /// <summary>
        /// Gets or sets the id, which is the technician's.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the web client's preferences as JSON.
        /// </summary>
        public string WebUserPreferences { get; set; }

        /// <summary>
        /// Gets or sets whether the technician was already invited to the survey.
        /// </summary>
        public bool SurveyPrompted { get; set; }
    }
}
