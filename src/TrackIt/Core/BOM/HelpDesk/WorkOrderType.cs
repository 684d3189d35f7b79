using System;

namespace TrackIt.Core.BOM.HelpDesk
{
    /// <summary>
    /// An entry of the work order type tree: a type, a subtype of a type, or a category of a
    /// subtype.
    /// </summary>
    [Serializable]
    public class WorkOrderType : IBOMObject
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the id of the type above it, or null for a type.
        /// </summary>
        public int? ParentId { get; set; }
    }
}
