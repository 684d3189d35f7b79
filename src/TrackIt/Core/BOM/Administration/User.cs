using System;
using System.Collections.Generic;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A person the help desk works for: who requests work, uses assets and borrows items.
    /// </summary>
    [Serializable]
    public class User : LockableBOMObject
    {
        public User()
        {
            Email = new EmailAddress();
            Phone = new PhoneNumber();
            Fax = new PhoneNumber();
            UserDefinedFields = new UserDefinedFieldCollection(new KeyValuePair<UserDefinedFieldType, int>(UserDefinedFieldType.Text, 2));
        }

        public string FullName { get; set; }

        public string Title { get; set; }

        public string EmployeeId { get; set; }

        public PhoneNumber Phone { get; set; }

        /// <summary>
        /// Gets or sets the second number, offered as an alternate call-back number.
        /// </summary>
        public PhoneNumber Fax { get; set; }

        /// <summary>
        /// Gets or sets the file name of the user's picture in the user repository.
        /// </summary>
        public string ImagePath { get; set; }

        public LocationInfo Location { get; set; }

        public DepartmentInfo Department { get; set; }

        public DepartmentNumberInfo DepartmentNumber { get; set; }

        public EmailAddress Email { get; set; }

        /// <summary>
        /// Gets or sets the user's billing rate per hour, which work orders for the user charge.
        /// </summary>
        public double? Rate { get; set; }

        public UserDefinedFieldCollection UserDefinedFields { get; set; }

        /// <summary>
        /// Gets the user's e-mail address when the user has one.
        /// </summary>
        public bool TryGetEmailAddress(out string emailAddress)
        {
            emailAddress = Email == null ? null : Email.Address;
            return !string.IsNullOrEmpty(emailAddress);
        }

        public UserInfo ToUserInfo()
        {
            return new UserInfo(FullName) { Id = Id };
        }
    }
}
