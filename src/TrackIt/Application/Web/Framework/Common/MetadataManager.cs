using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Helpers;
using TrackIt.Core.Localization;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// Writes the client's label scripts: for the label ids listed in a field ids file, a
    /// script {name}.{culture}.js that sets window.{name} to the labels by id.
    /// </summary>
    public static class MetadataManager
    {
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Writes the script when its content changed and returns its version, a hash of the
        /// content the client adds to the script's address.
        /// </summary>
        public static string GenerateJavaScript(string cultureName, string folderPath, string metadataName, string fieldIdsFileName)
        {
            var localizer = new Localizer(cultureName);
            var ids = File.ReadAllLines(Path.Combine(folderPath, fieldIdsFileName))
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && !line.StartsWith("#"))
                .Select(line => int.Parse(line, CultureInfo.InvariantCulture))
                .Distinct();
            var labels = ids.ToDictionary(id => id.ToString(CultureInfo.InvariantCulture), id => localizer.GetLabelLocalized(id));
            var script = string.Format("window.{0} = {1};\n", metadataName, Json.Encode(labels));
            string version;
            using (var sha = SHA1.Create())
            {
                version = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(script))).Replace("-", string.Empty).Substring(0, 12).ToLowerInvariant();
            }
            var path = Path.Combine(folderPath, string.Format("{0}.{1}.js", metadataName, localizer.Culture.Name));
            lock (SyncRoot)
            {
                if (!File.Exists(path) || File.ReadAllText(path) != script)
                {
                    File.WriteAllText(path, script);
                }
            }
            return version;
        }

        /// <summary>
        /// Translates a text of the program, given in en-US, into the culture of the current
        /// thread through the label that has it; a text no label has is given back as it is.
        /// </summary>
        public static string Translate(string text)
        {
            return new Localizer(System.Threading.Thread.CurrentThread.CurrentUICulture.Name).GetLabelByDefaultText(text);
        }
    }
}
