using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// An entry of the department number list, with the department it belongs to.
    /// </summary>
    [Serializable]
    public class DepartmentNumber : IBOMObject
    {
        public int Id { get; set; }

        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the name of the department the number belongs to, or null.
        /// </summary>
        public string Department { get; set; }

        public DepartmentNumberInfo ToDepartmentNumberInfo()
        {
            return new DepartmentNumberInfo(Number) { DepartmentName = Department };
        }
    }
}
