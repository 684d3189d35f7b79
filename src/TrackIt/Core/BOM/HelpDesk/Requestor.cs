using System;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Who asked for the work: a user of the user list, or only a name, with a call-back number.
    /// </summary>
    [Serializable]
    public class Requestor
    {
        public Requestor()
        {
            Phone = new PhoneNumber();
        }

        /// <summary>
        /// Gets the id of the requestor's user, or null when the requestor is only a name.
        /// </summary>
        public int? Id
        {
            get { return User == null ? (int?)null : User.Id; }
        }

        public User User { get; set; }

        public string Name { get; set; }

        public PhoneNumber Phone { get; set; }

        /// <summary>
        /// Gets the requestor's name: the user's full name, or the name typed in.
        /// </summary>
        public string FullName
        {
            get { return User != null ? User.FullName : Name; }
        }

        /// <summary>
        /// Gets the e-mail address of the requestor's user, when there is one.
        /// </summary>
        public bool TryGetEmailAddress(out string emailAddress)
        {
            emailAddress = null;
            return User != null && User.TryGetEmailAddress(out emailAddress);
        }
    }
}
