namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What a work order note is.
    /// </summary>
    public enum WorkOrderNoteType
    {
        IssueDescription = 1,
        TechnicianNote = 2,
        Resolution = 3,
        EmailMessageNote = 4,
        CommonNote = 5,
        CommonCommitNote = 6,
    }
}
