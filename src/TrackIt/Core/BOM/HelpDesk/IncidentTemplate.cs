/*
 * Sets incident templates apart from other work order templates by the classification they report.
 */
using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A template for incidents.
    /// </summary>
    [Serializable]
    public class IncidentTemplate : WorkOrderTemplate
    {
        public override WorkOrderClassification WorkOrderClassification
        {
            // The value is fixed, so every instance reports IncidentTemplate, whatever data it
            // holds.
            get { return WorkOrderClassification.IncidentTemplate; }
        }
    }
}
