using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The user-defined fields of a record, a numbered list for each kind of value.
    /// </summary>
    [Serializable]
    public class UserDefinedFieldCollection : Dictionary<UserDefinedFieldType, List<UserDefinedField>>
    {
        public UserDefinedFieldCollection()
        {
        }

        /// <summary>
        /// Makes the given number of empty fields of each kind.
        /// </summary>
        public UserDefinedFieldCollection(int textCount, int dateCount, int numericCount, int intCount, int lookupCount)
        {
            AddFields(UserDefinedFieldType.Text, textCount);
            AddFields(UserDefinedFieldType.Date, dateCount);
            AddFields(UserDefinedFieldType.Numeric, numericCount);
            AddFields(UserDefinedFieldType.Int, intCount);
            AddFields(UserDefinedFieldType.Lookup, lookupCount);
        }

        private void AddFields(UserDefinedFieldType type, int count)
        {
            var fields = new List<UserDefinedField>();
            for (int i = 0; i < count; i++)
            {
                fields.Add(new UserDefinedField(type));
            }
            this[type] = fields;
        }
    }
}
