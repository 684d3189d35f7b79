using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// The resolution notes of a work order.
    /// </summary>
    [Serializable]
    public class ResolutionWorkOrderNoteCollection : BOMCollection<ResolutionWorkOrderNote>
    {
    }
}
