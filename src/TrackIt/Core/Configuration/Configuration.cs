using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Linq;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// The configuration service: reads the XML settings files under App_Data/Configuration and
    /// keeps each parsed document until its client cache checksum is reset.
    /// </summary>
    public class Configuration : IDisposable
    {
        private static readonly ConcurrentDictionary<string, XElement> Cache = new ConcurrentDictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Drops the cached copy of the document, so the next reader loads it again.
        /// </summary>
        public void ResetClientCacheChecksum(ConfigurationLocator locator)
        {
            XElement removed;
            Cache.TryRemove(locator.Key, out removed);
        }

        /// <summary>
        /// Gets the root element of the settings file of the locator.
        /// </summary>
        public static XElement Load(ConfigurationLocator locator)
        {
            return Cache.GetOrAdd(locator.Key, key =>
            {
                var path = Path.Combine(ApplicationFolders.AppData, "Configuration", key + ".xml");
                if (!File.Exists(path))
                {
                    throw new FileNotFoundException("The settings file " + key + ".xml is missing.", path);
                }
                return XDocument.Load(path).Root;
            });
        }

        public void Dispose()
        {
        }
    }
}
