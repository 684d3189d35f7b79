namespace TrackIt.Core.BOM.ChangeManagement
{
    /// <summary>
    /// How the reviewers' decisions make the request's outcome.
    /// </summary>
    public enum ApprovalWorkflowType
    {
        Unanimous = 1,
        Majority = 2,
        FirstResponse = 3,
    }
}
