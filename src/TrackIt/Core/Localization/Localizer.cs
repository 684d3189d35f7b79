using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TrackIt.Utility.Common;

namespace TrackIt.Core.Localization
{
    /// <summary>
    /// Looks labels up by their numeric id in App_Data/Labels/{culture}.txt and
    /// {culture}.{part}.txt, one "id TAB text" line a label. A culture without a file, or a label missing from it, falls back to en-US.
    /// </summary>
    public class Localizer : ILocalizer
    {
        public const string DefaultCultureName = "en-US";

        private static readonly ConcurrentDictionary<string, Dictionary<int, string>> Labels = new ConcurrentDictionary<string, Dictionary<int, string>>(StringComparer.OrdinalIgnoreCase);

        public Localizer(string cultureName)
        {
            Culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(cultureName) ? DefaultCultureName : cultureName);
        }

        /// <summary>
        /// Gets the culture the labels are given in.
        /// </summary>
        public CultureInfo Culture { get; private set; }

        public string this[int id]
        {
            get { return GetLabelLocalized(id); }
        }

        /// <summary>
        /// Gets the label text; an unknown id gives an empty string.
        /// </summary>
        public string GetLabelLocalized(int id)
        {
            string text;
            if (GetLabels(Culture.Name).TryGetValue(id, out text) || GetLabels(DefaultCultureName).TryGetValue(id, out text))
            {
                return text;
            }
            return string.Empty;
        }

        /// <summary>
        /// Gets the label text, or the given text when there is no label of the id.
        /// </summary>
        public string GetLabelLocalized(int id, string defaultText)
        {
            var text = GetLabelLocalized(id);
            return text.Length == 0 ? defaultText : text;
        }

        /// <summary>
        /// Gets the label of this culture whose en-US text is the given text, or the text itself
        /// when no label has it.
        /// </summary>
        public string GetLabelByDefaultText(string defaultText)
        {
            foreach (var label in GetLabels(DefaultCultureName))
            {
                if (label.Value == defaultText)
                {
                    return GetLabelLocalized(label.Key);
                }
            }
            return defaultText;
        }

        /// <summary>
        /// The settings file of field metadata (default values).
        /// </summary>
        public const string MetadataConfigurationLocatorKey = "TrackIt.Core.Localization";

        public LocalizedMetadata GetLocalizedMetadata(int id)
        {
            return new LocalizedMetadata(id, GetLabelLocalized(id));
        }

        private static Dictionary<int, string> GetLabels(string cultureName)
        {
            return Labels.GetOrAdd(cultureName, name =>
            {
                var labels = new Dictionary<int, string>();
                var folder = Path.Combine(ApplicationFolders.AppData, "Labels");
                var files = Directory.Exists(folder) ? Directory.GetFiles(folder, name + ".*txt") : new string[0];
                foreach (var path in files.Where(f => Path.GetFileName(f).StartsWith(name + ".", StringComparison.OrdinalIgnoreCase)))
                {
                    foreach (var line in File.ReadAllLines(path))
                    {
                        var tab = line.IndexOf('\t');
                        int id;
                        if (tab > 0 && int.TryParse(line.Substring(0, tab), NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                        {
                            labels[id] = line.Substring(tab + 1).Replace("\\n", "\n");
                        }
                    }
                }
                return labels;
            });
        }
    }
}
