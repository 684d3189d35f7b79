using System;
using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// A web root of the test process's own, for tests that run the program's classes directly:
    /// its App_Data holds their database, settings and log.
    /// </summary>
    public static class TestWebRoot
    {
        static TestWebRoot()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "trackit-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(System.IO.Path.Combine(Path, "App_Data", "Configuration"));
            Environment.SetEnvironmentVariable(ApplicationFolders.WebRootVariable, Path);
        }

        public static string Path { get; private set; }

        /// <summary>
        /// Writes a settings file of the root.
        /// </summary>
        public static void WriteSettings(string locatorKey, string xml)
        {
            File.WriteAllText(System.IO.Path.Combine(Path, "App_Data", "Configuration", locatorKey + ".xml"), xml);
            using (var configuration = Core.Configuration.ConfigurationFactory.GetInstance())
            {
                configuration.ResetClientCacheChecksum(Core.Configuration.ConfigurationLocatorFactory.GetRampConfigurationLocator(locatorKey));
            }
        }
    }
}
