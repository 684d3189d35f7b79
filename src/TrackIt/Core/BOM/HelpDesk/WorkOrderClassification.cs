namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What kind of work order a record is.
    /// </summary>
    public enum WorkOrderClassification
    {
        Incident = 1,
        Assignment = 2,
        IncidentTemplate = 3,
        AssignmentTemplate = 4,
    }
}
