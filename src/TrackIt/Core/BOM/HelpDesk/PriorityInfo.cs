using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// A reference to a priority by its name.
    /// </summary>
    [Serializable]
    public class PriorityInfo
    {
        public PriorityInfo()
        {
        }

        public PriorityInfo(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }
}
