namespace TrackIt.Core.Localization
{
    /// <summary>
    /// Hands out localizers.
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Gets the localizer of the default culture (en-US).
        /// </summary>
        public static ILocalizer GetDefaultLocalizer()
        {
            return new Localizer(Localizer.DefaultCultureName);
        }
    }
}
