// Stand-in for the Microsoft Web Protection Library's AntiXss class (Microsoft.Security.Application),
// which is not served for this platform: GetSafeHtmlFragment hands on to NuGet's HtmlSanitizer.
using Ganss.Xss;

namespace Microsoft.Security.Application
{
    /// <summary>
    /// Cleans HTML written by users before it is shown to others.
    /// </summary>
    public static class AntiXss
    {
        private static readonly HtmlSanitizer Sanitizer = new HtmlSanitizer();

        /// <summary>
        /// Gets the HTML fragment without scripts, event handlers and other unsafe markup; null
        /// gives an empty string.
        /// </summary>
        public static string GetSafeHtmlFragment(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            return Sanitizer.Sanitize(input);
        }
    }
}
