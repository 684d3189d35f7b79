namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// Who may see a solution: everyone, or technicians only.
    /// </summary>
    public enum SolutionStateType
    {
        Public = 0,
        Private = 1
    }
}
