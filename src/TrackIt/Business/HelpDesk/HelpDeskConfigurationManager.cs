using System;
using System.ComponentModel;
using TrackIt.Core.Configuration;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// The help desk settings (App_Data/Configuration/TrackIt.Business.HelpDesk.xml).
    /// </summary>
    public class HelpDeskConfigurationManager
    {
        public const string ConfigurationLocatorKey = "TrackIt.Business.HelpDesk";

        /// <summary>
        /// Gets how work order notes are kept and listed.
        /// </summary>
        public NotesConfiguration NotesConfiguration
        {
            get
            {
                var settings = new SettingsFile(ConfigurationLocatorKey);
                ListSortDirection sort;
                if (!Enum.TryParse(settings.GetString("Notes", "sort", null), true, out sort))
                {
                    sort = ListSortDirection.Descending;
                }
                return new NotesConfiguration(settings.GetBoolean("Notes", "journalingEnabled", false), sort);
            }
        }

        /// <summary>
        /// Gets whether work orders may go through change management.
        /// </summary>
        public EcmConfiguration EcmConfiguration
        {
            get { return new EcmConfiguration(new SettingsFile(ConfigurationLocatorKey).GetBoolean("ChangeManagement", "enabled", false)); }
        }
    }
}
