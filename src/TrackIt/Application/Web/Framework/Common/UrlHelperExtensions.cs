using System.Web.Mvc;

namespace TrackIt.Application.Web.Framework.Common
{
    /// <summary>
    /// Where the web site keeps its static content.
    /// </summary>
    public static class UrlHelperExtensions
    {
        private const string ContentFolderName = "Content";

        /// <summary>
        /// Gets the virtual path of the content folder, ending with a slash.
        /// </summary>
        public static string GetContentFolderVirtualPath()
        {
            return "~/" + ContentFolderName + "/";
        }

        /// <summary>
        /// Gets the name of the content folder.
        /// </summary>
        public static string GetContentFolderName()
        {
            return ContentFolderName;
        }

        /// <summary>
        /// Gets the virtual path of a file under the content folder.
        /// </summary>
        public static string VersionedContent(this UrlHelper url, string contentPath)
        {
            return GetContentFolderVirtualPath() + contentPath;
        }
    }
}
