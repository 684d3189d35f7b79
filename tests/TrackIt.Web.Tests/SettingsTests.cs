/*
 * Checks how the mobile and web configuration classes turn settings XML into values: keywords,
 * numbers that are negative or not numbers, comma lists, flags written in any case, and links
 * missing parts. Each case writes the XML with WriteSettings and then constructs a new
 * configuration object that reads what was just written.
 */
using System.IO;
using System.Linq;
using TrackIt.Application.Web;
using TrackIt.Application.Web.Configuration;
using TrackIt.Utility.Common;
using Xunit;

namespace TrackIt.Web.Tests
{
    /// <summary>
    /// How the web client's settings files are read.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// Template for the mobile settings. {0} is the notification count and {1} the interval,
        /// and each case fills them in with string.Format.
        /// </summary>
        private const string MobileSettings = @"<configuration>
  <section name=""ViewWorkOrderFields"">
    <parameter name=""Summary"" visible=""TRUE"" />
    <parameter name=""Hours"" visible=""false"" />
    <parameter name=""Status"" visible=""Auto"" />
  </section>
  <section name=""Announcements""><parameter name=""notification"" count=""{0}"" interval=""{1}"" /></section>
  <section name=""Miscellaneous""><parameter name=""useNumberInputFields"" value="" en-US,FR "" /></section>
</configuration>";

        [Fact]
        public void MobileSettingsReadKeywordsAndFallBackToDefaultsOnBadNumbers()
        {
            // The keyword Continuous sets the count to 99999, and an interval that is not a number
            // falls back to 5. The culture list is trimmed, split at the comma and lowercased.
            // Hours, with visible false, is dropped, and the expected pairs are Summary:False and
            // Status:True.
            WriteSettings(MobileConfiguration.ConfigurationLocatorKey, string.Format(MobileSettings, "Continuous", "soon"));
            var settings = new MobileConfiguration();
            Assert.Equal(99999, settings.AnnouncementNotificationCount);
            Assert.Equal(5, settings.AnnouncementNotificationInterval);
            Assert.Equal(new[] { "en-us", "fr" }, settings.UseNumberInputFieldsForCultures);
            var fields = settings.ViewWorkOrderFields.Cast<Pair<string, bool>>().Select(f => f.First + ":" + f.Second);
            Assert.Equal(new[] { "Summary:False", "Status:True" }, fields);

            // A negative count is replaced by 3, while a valid interval of 7 is kept.
            WriteSettings(MobileConfiguration.ConfigurationLocatorKey, string.Format(MobileSettings, "-2", "7"));
            settings = new MobileConfiguration();
            Assert.Equal(3, settings.AnnouncementNotificationCount);
            Assert.Equal(7, settings.AnnouncementNotificationInterval);
        }

        [Fact]
        public void WebSettingsKeepOnlyVisibleCompleteLinksAndReadSwitchesInAnyCase()
        {
            // Of the four links, only "shown" has visible true and a non-blank url. The hidden
            // link, the one whose url is a single space and the one with no visible attribute are
            // all left out. autoLoginEnabled in capitals still reads as true, and pass-through is
            // off because the file does not set it.
            WriteSettings(TrackItWebConfiguration.ConfigurationLocatorKey, @"<configuration>
  <section name=""TechnicianWindowsAuthentication"">
    <parameter name=""autoLoginEnabled"" value=""TRUE"" />
    <parameter name=""passThroughDomain"" value=""CORP"" />
  </section>
  <section name=""CustomLinks"">
    <parameter name=""shown"" visible=""True"" url=""http://intranet.test/"" text=""Intranet"" />
    <parameter name=""hidden"" visible=""false"" url=""http://hidden.test/"" text=""Hidden"" />
    <parameter name=""blank"" visible=""true"" url="" "" text=""No address"" />
    <parameter name=""unset"" url=""http://unset.test/"" text=""Unset"" />
  </section>
</configuration>");
            var settings = new TrackItWebConfiguration();
            Assert.True(settings.IsAutoLoginEnabled);
            Assert.False(settings.IsPassThroughEnabled);
            Assert.Equal("CORP", settings.PassThroughDomain);
            Assert.Equal(new[] { "Intranet" }, settings.CustomLinks.Select(l => l.Text));
        }

        /// <summary>
        /// Writes a settings file of the web root that the program's classes find when the tests
        /// run them: the test process's base directory.
        /// </summary>
        private static void WriteSettings(string locatorKey, string xml)
        {
            // The file goes under App_Data/Configuration and is named after the locator key.
            var folder = Directory.CreateDirectory(Path.Combine(ApplicationFolders.AppData, "Configuration")).FullName;
            File.WriteAllText(Path.Combine(folder, locatorKey + ".xml"), xml);
            // The locator's cache checksum is reset after each write. This lets a second write in
            // the same test take effect, which the count 3 and interval 7 case relies on.
            using (var configuration = Core.Configuration.ConfigurationFactory.GetInstance())
            {
                configuration.ResetClientCacheChecksum(Core.Configuration.ConfigurationLocatorFactory.GetRampConfigurationLocator(locatorKey));
            }
        }
    }
}
