using System;

namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// The program's licence. An item it does not hold is granted a quantity of 0.
    /// </summary>
    public class License
    {
        public string SerialNumber { get; private set; }

        public string CompanyName { get; private set; }

        public DateTime? ValidToDate { get; private set; }

        public string ValidToDateAsString
        {
            get { return ValidToDate.HasValue ? ValidToDate.Value.ToShortDateString() : string.Empty; }
        }

        public LicenseItem GetLicenseItem(LicenseItemName name)
        {
            return new LicenseItem(0);
        }

        /// <summary>
        /// Tells whether the item is granted.
        /// </summary>
        public bool IsItemLicensed(LicenseItemName name)
        {
            return GetLicenseItem(name).Quantity > 0;
        }
    }
}
