/*
 * An e-mail address held as a single serializable string.
 */
using System;

namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// An e-mail address.
    /// </summary>
    [Serializable]
    public class EmailAddress
    {
        public EmailAddress()
        {
        }

        /// <summary>
        /// Stores the address as given, without checking its form.
        /// </summary>
        public EmailAddress(string address)
        {
            Address = address;
        }

        public string Address { get; set; }
    }
}
