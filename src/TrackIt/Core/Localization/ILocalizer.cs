namespace TrackIt.Core.Localization
{
    /// <summary>
    /// Gives label texts by their numeric ids.
    /// </summary>
    public interface ILocalizer
    {
        string this[int id] { get; }

        string GetLabelLocalized(int id);
    }
}
