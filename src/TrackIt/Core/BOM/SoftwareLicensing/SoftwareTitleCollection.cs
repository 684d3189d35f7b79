/*
 * Gives software titles a collection type of their own on top of BOMCollection, built from a
 * sequence of titles.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.SoftwareLicensing
{
    /// <summary>
    /// A list of software titles.
    /// </summary>
    [Serializable]
    public class SoftwareTitleCollection : BOMCollection<SoftwareTitle>
    {
        /// <summary>
        /// Hands the given titles to the base constructor unchanged; this class adds no members of
        /// its own.
        /// </summary>
        public SoftwareTitleCollection(IEnumerable<SoftwareTitle> titles)
            : base(titles)
        {
        }
    }
}
