using System;
using System.Collections.Generic;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The program's licence. An item it does not hold is granted a quantity of 0.
    /// </summary>
    public class License
    {
        private readonly Dictionary<LicenseItemName, LicenseItem> _items = new Dictionary<LicenseItemName, LicenseItem>();

        public string SerialNumber { get; private set; }

        public string CompanyName { get; private set; }

        public DateTime? ValidToDate { get; private set; }

        public string ValidToDateAsString
        {
            get { return ValidToDate.HasValue ? ValidToDate.Value.ToShortDateString() : string.Empty; }
        }

        public LicenseItem GetLicenseItem(LicenseItemName name)
        {
            LicenseItem item;
            return _items.TryGetValue(name, out item) ? item : new LicenseItem(name, 0);
        }

        /// <summary>
        /// Tells whether the item is granted and the licence has not expired.
        /// </summary>
        public bool IsItemLicensed(LicenseItemName name)
        {
            return GetLicenseItem(name).Quantity > 0 && (!ValidToDate.HasValue || ValidToDate.Value >= DateTime.Today);
        }
    }
}
