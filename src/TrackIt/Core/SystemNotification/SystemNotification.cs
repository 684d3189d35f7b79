using System;

namespace TrackIt.Core.SystemNotification
{
    /// <summary>
    /// The system notification service, whose settings (App_Data/Configuration/
    /// TrackIt.Core.SystemNotification.xml) say which background monitors run.
    /// </summary>
    public class SystemNotification : IDisposable
    {
        public const string ConfigurationLocatorKey = "TrackIt.Core.SystemNotification";

        public void Dispose()
        {
        }
    }
}
