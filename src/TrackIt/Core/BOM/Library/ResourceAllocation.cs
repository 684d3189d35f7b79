using System;

namespace TrackIt.Core.BOM.Library
{
    /// <summary>
    /// A library item: something technicians lend out, with its check-out history.
    /// </summary>
    [Serializable]
    public class ResourceAllocation : IBOMObject
    {
        public int Id { get; set; }
    }
}
