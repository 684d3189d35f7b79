/*
 * A serializable list of announcements, either empty or filled from a sequence.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A list of announcements.
    /// </summary>
    [Serializable]
    public class AnnouncementCollection : List<Announcement>
    {
        public AnnouncementCollection()
        {
        }

        /// <summary>
        /// Copies the sequence's items into the new list; a null sequence throws.
        /// </summary>
        public AnnouncementCollection(IEnumerable<Announcement> announcements)
            : base(announcements)
        {
        }
    }
}
