using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A vendor as a record names it.
    /// </summary>
    [Serializable]
    public class VendorInfo
    {
        public VendorInfo()
        {
        }

        public VendorInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
