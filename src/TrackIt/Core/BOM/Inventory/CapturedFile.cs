using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// A text file an audit read from the workstation, with its content.
    /// </summary>
    [Serializable]
    public class CapturedFile
    {
        public int Id { get; set; }

        public string FileName { get; set; }

        public string Data { get; set; }
    }
}
