namespace TrackIt.Core.BOM
{
    /// <summary>
    /// What a recorded change was part of.
    /// </summary>
    public enum AutoLogActivityType
    {
        WorkOrderModification = 2,
    }
}
