using System;

namespace TrackIt.Core.BOM.Common
{
    /// <summary>
    /// A telephone or fax number.
    /// </summary>
    [Serializable]
    public class PhoneNumber
    {
        public string Number { get; set; }
    }
}
