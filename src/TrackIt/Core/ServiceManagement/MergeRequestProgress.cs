namespace TrackIt.Core.ServiceManagement
{
    /// <summary>
    /// How far a merge request has come.
    /// </summary>
    public class MergeRequestProgress
    {
        public string FileBeingMerged { get; set; }

        public int NumberOfFilesLeftToMerge { get; set; }

        public int FilesFailed { get; set; }

        public int FilesMerged { get; set; }

        public int FilesSkipped { get; set; }

        public string RequestState { get; set; }

        /// <summary>
        /// Gets or sets the path of the request's log file.
        /// </summary>
        public string LogFile { get; set; }
    }
}
