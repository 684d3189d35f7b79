/*
 * Sets assignment templates apart from other work order templates by the classification they
 * report.
 */
using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A template for assignments.
    /// </summary>
    [Serializable]
    public class AssignmentTemplate : WorkOrderTemplate
    {
        public override WorkOrderClassification WorkOrderClassification
        {
            // The value is fixed, so every instance reports AssignmentTemplate, whatever data it
            // holds.
            get { return WorkOrderClassification.AssignmentTemplate; }
        }
    }
}
