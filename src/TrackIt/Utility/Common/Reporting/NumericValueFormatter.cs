using System.Globalization;

namespace TrackIt.Utility.Common.Reporting
{
    /// <summary>
    /// Shows stored hardware numbers with their units. Sizes are stored in bytes, speeds in
    /// MHz, network speeds in bits per second, printer speeds in pages a minute and printer
    /// resolutions in dots per inch. A value that is not a number is shown as it is.
    /// </summary>
    public static class NumericValueFormatter
    {
        private static readonly string[] SizeUnits = { "B", "KB", "MB", "GB", "TB", "PB" };
        private static readonly string[] NetworkSpeedUnits = { "bps", "Kbps", "Mbps", "Gbps", "Tbps" };

        /// <summary>
        /// Gets a byte count in the largest unit that keeps it at 1 or more, as "1.5 GB".
        /// </summary>
        public static string SizeWithUnits(string value)
        {
            return Scale(value, 1024, SizeUnits);
        }

        public static string SpeedWithUnits(string value)
        {
            double number;
            if (!TryParse(value, out number))
            {
                return value;
            }
            return number >= 1000
                ? string.Format(CultureInfo.CurrentCulture, "{0:0.##} GHz", number / 1000)
                : string.Format(CultureInfo.CurrentCulture, "{0:0.##} MHz", number);
        }

        public static string NetworkSpeedWithUnits(string value)
        {
            return Scale(value, 1000, NetworkSpeedUnits);
        }

        public static string PrinterSpeedWithUnits(string value)
        {
            return WithUnit(value, "ppm");
        }

        public static string PrinterResolutionWithUnits(string value)
        {
            return WithUnit(value, "dpi");
        }

        private static string WithUnit(string value, string unit)
        {
            double number;
            return TryParse(value, out number) ? string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", number, unit) : value;
        }

        private static string Scale(string value, double step, string[] units)
        {
            double number;
            if (!TryParse(value, out number))
            {
                return value;
            }
            int unit = 0;
            while (number >= step && unit < units.Length - 1)
            {
                number /= step;
                unit++;
            }
            return string.Format(CultureInfo.CurrentCulture, "{0:0.##} {1}", number, units[unit]);
        }

        private static bool TryParse(string value, out double number)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }
    }
}
