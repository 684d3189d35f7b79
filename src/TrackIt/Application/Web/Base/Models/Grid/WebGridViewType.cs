namespace TrackIt.Application.Web.Base.Models.Grid
{
    /// <summary>
    /// The kinds of grid view: shared by all technicians, or one technician's own.
    /// </summary>
    public enum WebGridViewType
    {
        Default,
        Local,
    }
}
