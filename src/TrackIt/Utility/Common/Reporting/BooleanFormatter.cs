using System;
using System.Globalization;

namespace TrackIt.Utility.Common.Reporting
{
    /// <summary>
    /// Shows a stored true/false value with the given yes and no words.
    /// </summary>
    public class BooleanFormatter
    {
        private readonly string _yes;
        private readonly string _no;

        public BooleanFormatter(string yes, string no)
        {
            _yes = yes;
            _no = no;
        }

        /// <summary>
        /// Gets the yes or no word for the value ("1", "true", any non-zero number is yes), or
        /// the value as it is when it is not a true/false value.
        /// </summary>
        public string Format(string format, object value, IFormatProvider formatProvider)
        {
            if (value == null)
            {
                return string.Empty;
            }
            if (value is bool)
            {
                return (bool)value ? _yes : _no;
            }
            var text = Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
            bool isTrue;
            if (bool.TryParse(text, out isTrue))
            {
                return isTrue ? _yes : _no;
            }
            decimal number;
            if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
            {
                return number != 0 ? _yes : _no;
            }
            return text;
        }
    }
}
