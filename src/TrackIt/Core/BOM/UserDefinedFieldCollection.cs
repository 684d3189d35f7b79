using System;
using System.Collections.Generic;

namespace TrackIt.Core.BOM
{
    /// <summary>
    /// The user-defined fields of a record, one list a kind.
    /// </summary>
    [Serializable]
    public class UserDefinedFieldCollection
    {
        public UserDefinedFieldCollection()
        {
            Fields = new Dictionary<UserDefinedFieldType, BOMCollection<MappedFieldHelper>>();
        }

        /// <summary>
        /// Makes a set with the given number of fields of each kind, in the order given.
        /// </summary>
        public UserDefinedFieldCollection(params KeyValuePair<UserDefinedFieldType, int>[] counts)
            : this()
        {
            foreach (var count in counts)
            {
                var list = new BOMCollection<MappedFieldHelper>();
                for (int i = 0; i < count.Value; i++)
                {
                    list.Add(new MappedFieldHelper(count.Key));
                }
                Fields[count.Key] = list;
            }
        }

        public Dictionary<UserDefinedFieldType, BOMCollection<MappedFieldHelper>> Fields { get; set; }

        /// <summary>
        /// Gets the fields of a kind; a kind the record has none of gives an empty list.
        /// </summary>
        public BOMCollection<MappedFieldHelper> this[UserDefinedFieldType type]
        {
            get
            {
                BOMCollection<MappedFieldHelper> list;
                if (!Fields.TryGetValue(type, out list))
                {
                    list = new BOMCollection<MappedFieldHelper>();
                    Fields[type] = list;
                }
                return list;
            }
        }
    }
}
