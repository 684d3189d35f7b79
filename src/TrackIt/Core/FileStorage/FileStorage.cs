using System;
using System.IO;
using TrackIt.Utility.Common;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Stores files on disk under App_Data/Files/{repository}/{key}, where a key is a
    /// relative path such as "12/report.pdf" or "Temp/{guid}/report.pdf".
    /// </summary>
    public class FileStorage : IDisposable
    {
        public const string FolderName = "Files";

        /// <summary>
        /// Stores the content under the key, replacing a file stored there before.
        /// </summary>
        public void Create(FileContent content, string repository, string key)
        {
            var path = GetFilePath(repository, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, content.RawBytes);
        }

        /// <summary>
        /// Reads the file stored under the key; a missing file throws FileNotFoundException.
        /// </summary>
        public FileContent Get(string repository, string key)
        {
            return new FileContent(File.ReadAllBytes(GetFilePath(repository, key)));
        }

        public bool Exists(string repository, string key)
        {
            return File.Exists(GetFilePath(repository, key));
        }

        /// <summary>
        /// Deletes the file stored under the key, if there is one.
        /// </summary>
        public void Delete(string repository, string key)
        {
            var path = GetFilePath(repository, key);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Stores a copy of the file under the source key under the key, replacing a file stored
        /// there before.
        /// </summary>
        public void Copy(string repository, string sourceKey, string key)
        {
            var path = GetFilePath(repository, key);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(GetFilePath(repository, sourceKey), path, true);
        }

        /// <summary>
        /// Deletes the folder of files under the key, if there is one.
        /// </summary>
        public void DeleteFolder(string repository, string key)
        {
            var path = GetPath(repository, key);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Gets the path of the file stored under the key. Files take an ending of their own, so
        /// a record's file (key "5") and the folder of its attachments (keys "5/...") can both
        /// exist.
        /// </summary>
        private static string GetFilePath(string repository, string key)
        {
            return GetPath(repository, key) + ".file";
        }

        /// <summary>
        /// Gets the full path of the key; a key that leaves its repository is refused.
        /// </summary>
        public static string GetPath(string repository, string key)
        {
            var root = Path.GetFullPath(Path.Combine(ApplicationFolders.AppData, FolderName, repository));
            var path = Path.GetFullPath(Path.Combine(root, key.Replace('\\', Path.DirectorySeparatorChar)));
            if (!path.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                throw new ArgumentException("The file key leaves its repository.", "key");
            }
            return path;
        }

        public void Dispose()
        {
        }
    }
}
