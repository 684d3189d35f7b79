using System.Globalization;
using System.IO;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Where the attached files of a record are kept in its repository: a folder per record id.
    /// </summary>
    public static class FileStoragePath
    {
        public static string GetFileStoragePath(int id, string fileName)
        {
            return Path.Combine(id.ToString(CultureInfo.InvariantCulture), Path.GetFileName(fileName));
        }
    }
}
