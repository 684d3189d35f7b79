using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The message notes of a work order.
    /// </summary>
    [Serializable]
    public class EmailMessageWorkOrderNoteCollection : BOMCollection<EmailMessageWorkOrderNote>
    {
    }
}
