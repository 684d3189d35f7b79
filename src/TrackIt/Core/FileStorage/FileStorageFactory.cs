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
    }
}
