namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Text helpers for values read from the client.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Gives null for null or empty text, else the text.
        /// </summary>
        public static string EmptyStringToNull(this string text)
        {
            return string.IsNullOrEmpty(text) ? null : text;
        }

        /// <summary>
        /// Gets the text cut to the length, at a word break within the tolerance, with the suffix.
        /// </summary>
        public static string Shorten(this string text, int maxLength, int wordTolerance, string suffix)
        {
            return StringUtility.Shorten(text, maxLength, wordTolerance, suffix);
        }

        /// <summary>
        /// Makes every line break "\r\n"; null stays null.
        /// </summary>
        public static string NormalizeLineBreaks(this string text)
        {
            return text == null ? null : text.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
        }
    }
}
