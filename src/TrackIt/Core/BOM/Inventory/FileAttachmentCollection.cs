using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The files kept with an asset.
    /// </summary>
    [Serializable]
    public class FileAttachmentCollection : BOMCollection<FileAttachment>
    {
    }
}
