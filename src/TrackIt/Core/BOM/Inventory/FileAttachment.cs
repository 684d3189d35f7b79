using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A file kept with an asset in the file store, by name; the asset's graphic is one.
    /// </summary>
    [Serializable]
    public class FileAttachment
    {
        public FileAttachment()
        {
        }

        public FileAttachment(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
