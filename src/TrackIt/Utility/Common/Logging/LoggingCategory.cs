namespace TrackIt.Utility.Common.Logging
{
    /// <summary>
    /// The part of the program a log line is about, written before the line.
    /// </summary>
    public class LoggingCategory
    {
        public LoggingCategory(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
