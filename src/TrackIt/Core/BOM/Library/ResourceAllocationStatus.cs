namespace TrackIt.Core.BOM.Library
{
    /// <summary>
    /// Where a library item stands: on the shelf, lent out, or out of use.
    /// </summary>
    public enum ResourceAllocationStatus
    {
        Available = 0,
        CheckedOut = 1,
        UnderRepair = 2,
        ReturnedWithProblems = 3,
        Retired = 4
    }
}
