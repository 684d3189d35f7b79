using System;

namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// A postal address in up to three lines.
    /// </summary>
    [Serializable]
    public class Address
    {
        public string Line1 { get; set; }

        public string Line2 { get; set; }

        public string Line3 { get; set; }
    }
}
