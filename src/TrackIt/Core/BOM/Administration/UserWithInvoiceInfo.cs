using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A requestor's user together with what the user's work is billed by.
    /// </summary>
    [Serializable]
    public class UserWithInvoiceInfo
    {
        public UserWithInvoiceInfo()
        {
        }

        public UserWithInvoiceInfo(User user)
        {
            Id = user.Id;
            FullName = user.FullName;
            Rate = user.Rate;
        }

        public int Id { get; set; }

        public string FullName { get; set; }

        public double? Rate { get; set; }
    }
}
