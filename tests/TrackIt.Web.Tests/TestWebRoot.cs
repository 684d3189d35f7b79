using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// The web root that the program's classes find when the tests run them directly: the test
    /// process's base directory, whose App_Data holds their settings.
    /// </summary>
    public static class TestWebRoot
    {
        /// <summary>
        /// Writes a settings file of the root.
        /// </summary>
        public static void WriteSettings(string locatorKey, string xml)
        {
            var folder = Directory.CreateDirectory(Path.Combine(ApplicationFolders.AppData, "Configuration")).FullName;
            File.WriteAllText(Path.Combine(folder, locatorKey + ".xml"), xml);
            using (var configuration = Core.Configuration.ConfigurationFactory.GetInstance())
            {
                configuration.ResetClientCacheChecksum(Core.Configuration.ConfigurationLocatorFactory.GetRampConfigurationLocator(locatorKey));
            }
        }
    }
}
