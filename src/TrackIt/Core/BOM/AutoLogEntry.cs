using System;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// One recorded change of one field of a record: the old and new values in the slot of
    /// their data type, and a display string for an id where it has one.
    /// </summary>
    [Serializable]
    public class AutoLogEntry : IBOMObject
    {
        public int Id { get; set; }

        public AutoLogIdentifier Identifier { get; set; }

        /// <summary>
        /// Gets or sets the id of the changed record.
        /// </summary>
        public int PkValue { get; set; }

        /// <summary>
        /// Gets or sets the activity the change was made in, or null.
        /// </summary>
        public int? ActivitySystemResourceId { get; set; }

        public InsertUpdateDeleteCodeType InsertUpdateDeleteCode { get; set; }

        public DbChangeLogDataType DbChangeLogDataType { get; set; }

        public string TechnicianName { get; set; }

        public DateTime ChangeDate { get; set; }

        /// <summary>
        /// Gets when the change was made: the <see cref="ChangeDate"/>.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public DateTime CreatedTime
        {
            get { return ChangeDate; }
        }

        /// <summary>
        /// Gets who made the change: the <see cref="TechnicianName"/>.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string PrincipalName
        {
            get { return TechnicianName; }
        }

        public DateTime DateValueOld { get; set; }

        public DateTime DateValueNew { get; set; }

        public int? IntValueOld { get; set; }

        public int? IntValueNew { get; set; }

        public string StringValueOld { get; set; }

        public string StringValueNew { get; set; }

        public string TextValueOld { get; set; }

        public string TextValueNew { get; set; }

        /// <summary>
        /// Gets whether an int value has display strings in the string slots.
        /// </summary>
        public bool HasConvenienceValue { get; set; }
    }
}
