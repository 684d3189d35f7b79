/*
 * Holds software licences as a serializable list, built either empty or from an existing sequence.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// A list of software licences.
    /// </summary>
    [Serializable]
    public class SoftwareLicenseCollection : List<SoftwareLicense>
    {
        public SoftwareLicenseCollection()
        {
        }

        /// <summary>
        /// Copies the licences in the sequence's order; a null sequence throws.
        /// </summary>
        public SoftwareLicenseCollection(IEnumerable<SoftwareLicense> licenses)
            : base(licenses)
        {
        }
    }
}
