using TrackIt.Core.Configuration;

namespace TrackIt.Core.SystemNotification
{
    /// <summary>
    /// The schedule of a background monitor, from the section of the monitor's name in the
    /// system notification settings.
    /// </summary>
    public class MonitorScheduleConfiguration : ConfigurationDataHandler
    {
        public MonitorScheduleConfiguration(string serviceName)
            : base(SystemNotification.ConfigurationLocatorKey)
        {
            var parameter = ComponentRootSection.GetSubsection(serviceName).GetStringParameter("enabled");
            bool enabled;
            IsEnabled = parameter != null && bool.TryParse(parameter.Value, out enabled) ? enabled : (bool?)null;
        }

        /// <summary>
        /// Gets whether the monitor runs, or null when its settings do not say.
        /// </summary>
        public bool? IsEnabled { get; private set; }
    }
}
