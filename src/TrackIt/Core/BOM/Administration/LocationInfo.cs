using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A location as a record names it.
    /// </summary>
    [Serializable]
    public class LocationInfo
    {
        public LocationInfo()
        {
        }

        public LocationInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
