using System;
using Newtonsoft.Json;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// One user-defined field of a record. The value is kept in the slot of its kind, so it reads
    /// back with the type it was given (text and lookups as strings, dates as DateTime, numerics as
    /// double, integers as int).
    /// </summary>
    [Serializable]
    public class UserDefinedField
    {
        public UserDefinedField()
        {
        }

        public UserDefinedField(UserDefinedFieldType type)
        {
            Type = type;
        }

        public UserDefinedFieldType Type { get; set; }

        public string TextValue { get; set; }

        public DateTime? DateValue { get; set; }

        public double? NumericValue { get; set; }

        public int? IntValue { get; set; }

        /// <summary>
        /// Gets or sets the value in the slot of the field's kind; null clears it.
        /// </summary>
        [JsonIgnore]
        public object Value
        {
            get
            {
                switch (Type)
                {
                    case UserDefinedFieldType.Date:
                        return DateValue;
                    case UserDefinedFieldType.Numeric:
                        return NumericValue;
                    case UserDefinedFieldType.Int:
                        return IntValue;
                    default:
                        return TextValue;
                }
            }
            set
            {
                switch (Type)
                {
                    case UserDefinedFieldType.Date:
                        DateValue = value == null ? (DateTime?)null : Convert.ToDateTime(value);
                        break;
                    case UserDefinedFieldType.Numeric:
                        NumericValue = value == null ? (double?)null : Convert.ToDouble(value);
                        break;
                    case UserDefinedFieldType.Int:
                        IntValue = value == null ? (int?)null : Convert.ToInt32(value);
                        break;
                    default:
                        TextValue = value == null ? null : Convert.ToString(value);
                        break;
                }
            }
        }
    }
}
