using System;

namespace TrackIt.Core.BOM.Administration
{
    /// <summary>
    /// A reference to a department number (a cost centre) by its number.
    /// </summary>
    [Serializable]
    public class DepartmentNumberInfo
    {
        public DepartmentNumberInfo()
        {
        }

        public DepartmentNumberInfo(string number)
        {
            Number = number;
        }

        public string Number { get; set; }

        /// <summary>
        /// Gets or sets the name of the department the number belongs to, when the list says.
        /// </summary>
        public string DepartmentName { get; set; }
    }
}
