using System;

namespace TrackIt.Core.BOM.Notification
{
    /// <summary>
    /// The sender of a message: an address and the name shown with it.
    /// </summary>
    [Serializable]
    public class FromAddress
    {
        public FromAddress(string address, string displayName)
        {
            Address = address;
            DisplayName = displayName;
        }

        public string Address { get; private set; }

        public string DisplayName { get; private set; }
    }
}
