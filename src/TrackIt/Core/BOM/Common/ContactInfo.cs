using System;

namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// How to reach someone: the person to ask for, e-mail, phone, fax and postal address.
    /// </summary>
    [Serializable]
    public class ContactInfo
    {
        public ContactInfo()
        {
            Email = new EmailAddress();
            Phone = new PhoneNumber();
            Fax = new PhoneNumber();
            Address = new Address();
        }

        public string ContactName { get; set; }

        public EmailAddress Email { get; set; }

        public PhoneNumber Phone { get; set; }

        public PhoneNumber Fax { get; set; }

        public Address Address { get; set; }
    }
}
