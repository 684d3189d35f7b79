using System;
using System.Collections.Generic;
using TrackIt.Core.BOM;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Records the audit trail of a record: given the values of its fields before and after a
    /// save, keyed "TABLE.COLUMN" (a "#n" after it tells apart the rows of a child list), it stores one AutoLogEntry for each field set, changed or
    /// cleared, under the session's activity and the technician's name.
    /// </summary>
    public static class AutoLogRecorder
    {
        /// <summary>
        /// Records the differences; a null "before" records every field with a value as set on a
        /// new record. Values may be strings, ints, doubles or dates (nullable or not).
        /// </summary>
        public static void Record(DBSession session, string pkTableName, int pkValue, IDictionary<string, object> before, IDictionary<string, object> after)
        {
            var now = DateTime.Now;
            foreach (var field in after)
            {
                object oldValue = null;
                if (before != null)
                {
                    before.TryGetValue(field.Key, out oldValue);
                }
                if (Equals(Normalize(oldValue), Normalize(field.Value)))
                {
                    continue;
                }
                var separator = field.Key.IndexOf('.');
                var marker = field.Key.IndexOf('#');
                var column = marker < 0 ? field.Key.Substring(separator + 1) : field.Key.Substring(separator + 1, marker - separator - 1);
                var entry = new AutoLogEntry
                {
                    Identifier = new AutoLogIdentifier { TableName = field.Key.Substring(0, separator), ColumnName = column, PkTableName = pkTableName },
                    PkValue = pkValue,
                    ActivitySystemResourceId = session.AutoLogActivityId,
                    InsertUpdateDeleteCode = before == null || oldValue == null ? InsertUpdateDeleteCodeType.Insert : (field.Value == null ? InsertUpdateDeleteCodeType.Delete : InsertUpdateDeleteCodeType.Update),
                    TechnicianName = session.Credentials.FullName,
                    ChangeDate = now,
                };
                SetValues(entry, Normalize(oldValue), Normalize(field.Value));
                session.Save(entry);
            }
        }

        private static object Normalize(object value)
        {
            var text = value as string;
            if (text != null && text.Length == 0)
            {
                return null;
            }
            if (value is double || value is float || value is decimal)
            {
                return Convert.ToDouble(value).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }

        private static void SetValues(AutoLogEntry entry, object oldValue, object newValue)
        {
            var sample = newValue ?? oldValue;
            if (sample is DateTime)
            {
                entry.DbChangeLogDataType = DbChangeLogDataType.Date;
                entry.DateValueOld = oldValue == null ? DateTime.MinValue : (DateTime)oldValue;
                entry.DateValueNew = newValue == null ? DateTime.MinValue : (DateTime)newValue;
            }
            else if (sample is int)
            {
                entry.DbChangeLogDataType = DbChangeLogDataType.Int;
                entry.IntValueOld = (int?)oldValue;
                entry.IntValueNew = (int?)newValue;
            }
            else
            {
                var oldText = (string)oldValue;
                var newText = (string)newValue;
                bool isLong = (oldText != null && oldText.Length > 255) || (newText != null && newText.Length > 255) || (oldText ?? string.Empty).Contains("\n") || (newText ?? string.Empty).Contains("\n");
                if (isLong)
                {
                    entry.DbChangeLogDataType = DbChangeLogDataType.Text;
                    entry.TextValueOld = oldText;
                    entry.TextValueNew = newText;
                }
                else
                {
                    entry.DbChangeLogDataType = DbChangeLogDataType.NVarChar;
                    entry.StringValueOld = oldText;
                    entry.StringValueNew = newText;
                }
            }
        }
    }
}
