using System;
using System.Runtime.Serialization;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// One user-defined field of a record: its kind and its value (text, date, number or
    /// integer, or null).
    /// </summary>
    [Serializable]
    public class MappedFieldHelper
    {
        public MappedFieldHelper()
        {
        }

        public MappedFieldHelper(UserDefinedFieldType type)
        {
            Type = type;
        }

        public UserDefinedFieldType Type { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Gives a stored value back its kind's type; JSON reads whole numbers as Int64 and
        /// fractions as Double.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (Value == null)
            {
                return;
            }
            switch (Type)
            {
                case UserDefinedFieldType.Int:
                    Value = Convert.ToInt32(Value);
                    break;
                case UserDefinedFieldType.Numeric:
                    Value = Convert.ToDouble(Value);
                    break;
                case UserDefinedFieldType.Date:
                    Value = Convert.ToDateTime(Value);
                    break;
                default:
                    Value = Convert.ToString(Value);
                    break;
            }
        }
    }
}
