using System;

namespace TrackIt.Core.BOM.Inventory
{
    /// <summary>
    /// One audit of an asset: when it was taken, the hardware property values it found and the
    /// files it captured. Kept with the asset.
    /// </summary>
    [Serializable]
    public class Audit
    {
        public Audit()
        {
            FileCaptures = new CapturedFileCollection();
            PropertyValues = new PropertyValueCollection();
        }

        public int Id { get; set; }

        public DateTime? AuditDate { get; set; }

        /// <summary>
        /// Gets or sets 1 when the audit came from a licensed audit agent, 0 for an empty audit.
        /// </summary>
        public int License { get; set; }

        public CapturedFileCollection FileCaptures { get; set; }

        public PropertyValueCollection PropertyValues { get; set; }
    }
}
