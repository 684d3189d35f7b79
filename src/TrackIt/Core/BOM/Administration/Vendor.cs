using System;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A company things are bought or leased from, with its contact details.
    /// </summary>
    [Serializable]
    public class Vendor : IBOMObject
    {
        public Vendor()
        {
            ContactInfo = new ContactInfo();
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public ContactInfo ContactInfo { get; set; }
    }
}
