using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// An entry of the location list.
    /// </summary>
    [Serializable]
    public class Location : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public LocationInfo ToLocationInfo()
        {
            return new LocationInfo(Name);
        }
    }
}
