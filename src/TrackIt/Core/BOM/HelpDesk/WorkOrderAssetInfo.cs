/*
 * Carries the asset details a work order shows, as plain settable values with no logic. Location
 * and department use the same reference types as invoice lines.
 */
using System;
using TrackIt.Core.BOM.Administration;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// What a work order shows of its asset.
    /// </summary>
    [Serializable]
    public class WorkOrderAssetInfo
    {
        /// <summary>
        /// Id is a number and Identifier is free text; they are separate fields, and nothing in
        /// this class ties them together.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public string Identifier { get; set; }

        public string LocalizedAssetTypeName { get; set; }

        public LocationInfo Location { get; set; }

        public DepartmentInfo Department { get; set; }

        public DepartmentNumberInfo DepartmentNumber { get; set; }

        public string Manufacturer { get; set; }

        public string Model { get; set; }

        public string Custom1 { get; set; }

        public string Custom2 { get; set; }

        public string Graphic { get; set; }
    }
}
