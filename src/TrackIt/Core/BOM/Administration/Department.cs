using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// An entry of the department list, with the department number it is billed to.
    /// </summary>
    [Serializable]
    public class Department : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the number of the department's department number, or null.
        /// </summary>
        public string DepartmentNumber { get; set; }

        public DepartmentInfo ToDepartmentInfo()
        {
            return new DepartmentInfo(Name);
        }
    }
}
