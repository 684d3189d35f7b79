using System;
using System.IO;
using System.Text;

namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// Writes the program's log to App_Data/Logs/TrackIt.log.
    /// </summary>
    public static class Log
    {
        private static readonly object SyncRoot = new object();

        /// <summary>
        /// Gets the path of the log file.
        /// </summary>
        public static string FilePath
        {
            get { return Path.Combine(Directory.CreateDirectory(Path.Combine(ApplicationFolders.AppData, "Logs")).FullName, "TrackIt.log"); }
        }

        /// <summary>
        /// Writes an information line that is always kept.
        /// </summary>
        public static void InfoForce(string format, params object[] args)
        {
            Write("INFO", null, format, args);
        }

        public static void Warn(string format, params object[] args)
        {
            Write("WARN", null, format, args);
        }

        public static void Warn(Exception exception)
        {
            Write("WARN", exception, null);
        }

        /// <summary>
        /// Writes a warning line that is always kept.
        /// </summary>
        public static void WarnForce(string format, params object[] args)
        {
            Write("WARN", null, format, args);
        }

        /// <summary>
        /// Writes a warning line of the category (none when null) that is always kept.
        /// </summary>
        public static void WarnForce(LoggingCategory category, Exception exception, string format, params object[] args)
        {
            Write("WARN", exception, category == null ? format : "[" + category.Name + "] " + format, args);
        }

        public static void Error(Exception exception, string format, params object[] args)
        {
            Write("ERROR", exception, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write("ERROR", null, format, args);
        }

        public static void Error(Exception exception)
        {
            Write("ERROR", exception, null);
        }

        private static void Write(string level, Exception exception, string format, params object[] args)
        {
            var line = new StringBuilder();
            line.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff} {1} ", DateTime.Now, level);
            if (format != null)
            {
                line.Append(args != null && args.Length > 0 ? string.Format(format, args) : format);
            }
            if (exception != null)
            {
                line.AppendLine().Append(exception);
            }
            try
            {
                lock (SyncRoot)
                {
                    File.AppendAllText(FilePath, line.AppendLine().ToString());
                }
            }
            catch (IOException)
            {
                // A log that cannot be written must not break the request that logs.
            }
        }
    }
}
