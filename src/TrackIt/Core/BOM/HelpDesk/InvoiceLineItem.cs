using System;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// One billed line of a work order: where and for which department, the hours, the hourly
    /// rate and the charge.
    /// </summary>
    [Serializable]
    public class InvoiceLineItem
    {
        public LocationInfo Location { get; set; }

        public DepartmentInfo Department { get; set; }

        public DepartmentNumberInfo DepartmentNumber { get; set; }

        public double? Hours { get; set; }

        public double? Charge { get; set; }

        public double? Rate { get; set; }
    }
}
