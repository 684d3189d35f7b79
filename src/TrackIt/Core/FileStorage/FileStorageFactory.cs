namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// Hands out the file storage.
    /// </summary>
    public static class FileStorageFactory
    {
        public static FileStorage GetInstance()
        {
            return new FileStorage();
        }

        /// <summary>
        /// Hands out the file storage; the files are the same for every technician.
        /// </summary>
        public static FileStorage GetInstance(TrackIt.Core.Credential.SecurityCredentials credentials)
        {
            return new FileStorage();
        }
    }
}
