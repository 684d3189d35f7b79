using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A requestor's user together with what the user's work is billed by.
    /// </summary>
    [Serializable]
    public class UserWithInvoiceInfo
    {
        public int Id { get; set; }
    }
}
