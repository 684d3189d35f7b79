namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// Where a tracked item came from.
    /// </summary>
    public enum ItemSource
    {
        /// <summary>Entered by a technician.</summary>
        Manual = 0,

        /// <summary>Taken from a hardware audit.</summary>
        Audit = 1,

        /// <summary>Made on the asset being edited and not stored yet.</summary>
        Pseudo = 2,
    }
}
