namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Text helpers of the object model.
    /// </summary>
    public static class StringUtility
    {
        /// <summary>
        /// Cuts the text to maxLength characters and appends the suffix. When a space lies within
        /// the last wordTolerance characters kept, the cut is made there, so a word is not split.
        /// Text that fits, and null, are returned as they are.
        /// </summary>
        public static string Shorten(string text, int maxLength, int wordTolerance, string suffix)
        {
            if (text == null || text.Length <= maxLength)
            {
                return text;
            }
            int cut = maxLength;
            int space = text.LastIndexOf(' ', maxLength - 1, System.Math.Min(wordTolerance, maxLength));
            if (space > 0)
            {
                cut = space;
            }
            return text.Substring(0, cut).TrimEnd() + suffix;
        }

        /// <summary>
        /// Gets null for empty text, else the text.
        /// </summary>
        public static string EmptyStringToNull(string text)
        {
            return text.EmptyStringToNull();
        }

        /// <summary>
        /// Gets the text with every line break written as CR LF.
        /// </summary>
        public static string NormalizeLineBreaks(string text)
        {
            return text.NormalizeLineBreaks();
        }
    }
}
