/*
 * Holds assignments in a list that starts empty or is filled from a sequence passed to the base
 * collection's constructor.
 */
using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A list of assignments.
    /// </summary>
    [Serializable]
    public class AssignmentCollection : BOMCollection<Assignment>
    {
        public AssignmentCollection()
        {
        }

        public AssignmentCollection(IEnumerable<Assignment> assignments)
            : base(assignments)
        {
        }
    }
}
