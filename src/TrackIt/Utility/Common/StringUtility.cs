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

        /// <summary>
        /// Gives a file size in bytes, KB, MB or GB, such as "1.5 MB".
        /// </summary>
        public static string FormatFileSize(long size)
        {
            string[] units = { "KB", "MB", "GB" };
            if (size < 1024)
            {
                return size.ToString(System.Globalization.CultureInfo.InvariantCulture) + " bytes";
            }
            double value = size;
            int unit = -1;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }
}
