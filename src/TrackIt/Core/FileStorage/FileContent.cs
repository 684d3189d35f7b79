using System;

namespace TrackIt.Core.FileStorage
{
    /// <summary>
    /// The content of a stored file.
    /// </summary>
    [Serializable]
    public class FileContent
    {
        public FileContent(byte[] rawBytes)
        {
            RawBytes = rawBytes ?? new byte[0];
        }

        public byte[] RawBytes { get; private set; }
    }
}
