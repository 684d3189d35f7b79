using System;
using TrackIt.Core.BOM.Administration;
using TrackIt.Core.BOM.Common;

namespace TrackIt.Core.BOM.Library
{
    /// <summary>
    /// The contact details of the person a library item is lent to: phone, location, department
    /// and department number. Filled from the user when one is chosen, editable afterwards.
    /// </summary>
    [Serializable]
    public class ResourceAllocationAllocatedToInfo
    {
        /// <summary>
        /// Initializes a new instance with an empty phone.
        /// </summary>
        public ResourceAllocationAllocatedToInfo()
        {
            Phone = new PhoneNumber();
        }

        public PhoneNumber Phone { get; set; }

        public LocationInfo Location { get; set; }

        public DepartmentInfo Department { get; set; }

        public DepartmentNumberInfo DepartmentNumber { get; set; }
    }
}
