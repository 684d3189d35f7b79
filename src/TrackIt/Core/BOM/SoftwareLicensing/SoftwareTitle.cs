using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// A piece of software whose licences the program manages, and the installed programs and
    /// files that audits reconcile to it.
    /// </summary>
    [Serializable]
    public class SoftwareTitle : LockableBOMObject
    {
        public SoftwareTitle()
        {
            ProgramIds = new IdCollection();
            FileIds = new IdCollection();
            Licenses = new SoftwareLicenseCollection();
            AssociatedAssets = new AssetRepresentationCollection();
        }

        /// <summary>
        /// Gets or sets the title's licences, as the business layer loaded them with the title.
        /// </summary>
        [JsonIgnore]
        public SoftwareLicenseCollection Licenses { get; set; }

        /// <summary>
        /// Gets or sets the assets the title is installed on, each with the licence it has, as
        /// the business layer loaded them with the title.
        /// </summary>
        [JsonIgnore]
        public AssetRepresentationCollection AssociatedAssets { get; set; }

        public string Name { get; set; }

        public SoftwarePublisher Publisher { get; set; }

        /// <summary>Gets or sets the number of licences owned.</summary>
        public int LicenseOwned { get; set; }

        /// <summary>Gets or sets the number of licences assigned to assets.</summary>
        public int LicenseUsed { get; set; }

        /// <summary>Gets or sets the number of assets that have the software but no licence.</summary>
        public int AssetsWithoutLicenseCount { get; set; }

        public bool IsRetired { get; set; }

        /// <summary>Gets or sets the installed programs reconciled to the title.</summary>
        public IdCollection ProgramIds { get; set; }

        /// <summary>Gets or sets the installed files reconciled to the title.</summary>
        public IdCollection FileIds { get; set; }
    }
}
