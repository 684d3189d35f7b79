namespace TrackIt.Core.BOM
{
    /// <summary>
    /// Activities that recorded changes are filed under.
    /// </summary>
    public static class ActivityType
    {
        /// <summary>
        /// Changes a technician makes while working in the program.
        /// </summary>
        public const int LoginUsageActivity = 1;
    }
}
