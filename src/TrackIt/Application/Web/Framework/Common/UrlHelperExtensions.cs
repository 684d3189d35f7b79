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
    }
}
