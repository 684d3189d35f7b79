using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A vendor as a record names it.
    /// </summary>
    [Serializable]
    public class VendorInfo
    {
        public string Name { get; set; }
    }
}
