namespace TrackIt.Core.Licensing
{
    /// <summary>
    /// What the sign-in page and the client are told of the licence.
    /// </summary>
    public class LicenseInfo
    {
        public LicenseInfo(License license)
        {
            IsOnlineDemo = license.IsItemLicensed(LicenseItemName.TrackItOnlineDemo);
        }

        /// <summary>
        /// Gets whether the program runs as the online demonstration.
        /// </summary>
        public bool IsOnlineDemo { get; private set; }
    }
}
