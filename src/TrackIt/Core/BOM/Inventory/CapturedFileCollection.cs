using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// The files an audit captured.
    /// </summary>
    [Serializable]
    public class CapturedFileCollection : BOMCollection<CapturedFile>
    {
    }
}
