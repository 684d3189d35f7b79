using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A reference to a work order type, subtype or category by its name.
    /// </summary>
    [Serializable]
    public class WorkOrderTypeInfo
    {
        public WorkOrderTypeInfo()
        {
        }

        public WorkOrderTypeInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
