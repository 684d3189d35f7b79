using System.ComponentModel;

namespace TrackIt.Business.HelpDesk
{
    /// <summary>
    /// Whether notes are kept as a journal, and the order they are listed in by date.
    /// </summary>
    public class NotesConfiguration
    {
        public NotesConfiguration(bool journalingEnabled, ListSortDirection notesSort)
        {
            JournalingEnabled = journalingEnabled;
            NotesSort = notesSort;
        }

        public bool JournalingEnabled { get; private set; }

        public ListSortDirection NotesSort { get; private set; }
    }
}
