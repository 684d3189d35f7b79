using System;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Purchasing
{
    /// <summary>
    /// The vendor of a purchase order and how to reach it for this order.
    /// </summary>
    [Serializable]
    public class VendorInformation
    {
        public VendorInformation()
        {
            Address = new Address();
            Phone = new PhoneNumber();
            Fax = new PhoneNumber();
        }

        public VendorInfo Vendor { get; set; }

        public Address Address { get; set; }

        public string Contact { get; set; }

        public PhoneNumber Phone { get; set; }

        public PhoneNumber Fax { get; set; }
    }
}
