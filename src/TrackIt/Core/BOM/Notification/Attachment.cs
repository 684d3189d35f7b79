using System;

namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// A file attached to a message: its name and content.
    /// </summary>
    [Serializable]
    public class Attachment
    {
        public Attachment(string name, byte[] data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; private set; }

        public byte[] Data { get; private set; }
    }
}
