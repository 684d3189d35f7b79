using System;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// Which field a change log entry is about: the table and column of the field, and the
    /// table of the record the field belongs to.
    /// </summary>
    [Serializable]
    public class AutoLogIdentifier
    {
        public string TableName { get; set; }

        public string ColumnName { get; set; }

        public string PkTableName { get; set; }
    }
}
