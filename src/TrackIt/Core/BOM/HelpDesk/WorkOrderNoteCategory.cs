using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// An entry of the note category list.
    /// </summary>
    [Serializable]
    public class WorkOrderNoteCategory : IBOMObject
    {
        public int Id { get; set; }

        public string Description { get; set; }

        public string LocalizedDescription
        {
            get { return Description; }
        }
    }
}
