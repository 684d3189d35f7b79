using System;
using System.IO;
using System.Web.Hosting;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Locates the folders of the running web site: the web root and its App_Data folder.
    /// </summary>
    public static class ApplicationFolders
    {
        /// <summary>
        /// Gets the physical path of the web root.
        /// </summary>
        public static string WebRoot
        {
            get
            {
                return HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
            }
        }

        /// <summary>
        /// Gets the physical path of the App_Data folder, creating it when missing.
        /// </summary>
        public static string AppData
        {
            get { return Directory.CreateDirectory(Path.Combine(WebRoot, "App_Data")).FullName; }
        }

        /// <summary>
        /// Maps a path beginning with ~/ onto the web root; other paths are returned as they are.
        /// </summary>
        public static string MapPath(string path)
        {
            if (path != null && path.StartsWith("~/"))
            {
                return Path.Combine(WebRoot, path.Substring(2).Replace('/', Path.DirectorySeparatorChar));
            }
            return path;
        }
    }
}
