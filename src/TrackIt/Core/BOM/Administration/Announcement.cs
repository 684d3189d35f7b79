using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A message shown to every technician until it expires.
    /// </summary>
    [Serializable]
    public class Announcement : IBOMObject
    {
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the message, as HTML.
        /// </summary>
        public string Message { get; set; }

        public DateTime CreatedDate { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ExpirationDate { get; set; }
    }
}
