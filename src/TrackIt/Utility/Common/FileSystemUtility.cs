using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// File name helpers.
    /// </summary>
    public static class FileSystemUtility
    {
        /// <summary>
        /// Gets the file name, or when it is taken (ignoring case) the first free one of
        /// "name (2).ext", "name (3).ext"...
        /// </summary>
        public static string GetUniqueFileName(string fileName, IEnumerable<string> takenNames)
        {
            var taken = new HashSet<string>(takenNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            var candidate = fileName;
            for (int i = 2; taken.Contains(candidate); i++)
            {
                candidate = string.Format("{0} ({1}){2}", name, i, extension);
            }
            return candidate;
        }
    }
}
