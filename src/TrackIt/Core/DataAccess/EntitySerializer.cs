/*
 * Serialize and Deserialize each set a per-thread current session for one Json.NET call and
 * restore the previous one afterwards. The contract resolver attaches a reference converter to
 * each property whose declared type is an IBOMObject. That converter writes a saved object as its
 * id and reads it back through the session's Get, which returns the instance already tracked or
 * loads a new one. Loading it calls Deserialize again inside the outer call, which is why the
 * session is saved and restored rather than simply cleared.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using TrackIt.Core.BOM;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// Turns entities into the JSON of their rows. A property that holds another stored object
    /// keeps only its id, {"$entity": id}, and is loaded again through the session on read;
    /// an object that has no id yet stays inline.
    /// </summary>
    internal static class EntitySerializer
    {
        /// <summary>
        /// Auto writes "$type" only where the runtime type differs from the declared one; Replace
        /// builds new objects and collections instead of filling those a constructor made.
        /// </summary>
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.Auto,
            ContractResolver = new EntityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        };

        /// <summary>
        /// Read by the converter's ReadJson; it is set only while Serialize or Deserialize runs on
        /// this thread.
        /// </summary>
        [ThreadStatic]
        private static DBSession _session;

        public static string Serialize(DBSession session, object entity, Type type)
        {
            // Nested loads, as in Deserialize, then ReadJson, then Get, then Deserialize again,
            // restore the outer session in their finally blocks.
            var previous = _session;
            _session = session;
            try
            {
                // Passing the declared type lets Auto write a root "$type" when the entity is of a
                // derived type.
                return JsonConvert.SerializeObject(entity, type, Settings);
            }
            finally
            {
                _session = previous;
            }
        }

        public static object Deserialize(DBSession session, string json, Type type)
        {
            var previous = _session;
            _session = session;
            try
            {
                return JsonConvert.DeserializeObject(json, type, Settings);
            }
            finally
            {
                _session = previous;
            }
        }

        private sealed class EntityContractResolver : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                var propertyInfo = member as PropertyInfo;
                if (propertyInfo != null)
                {
                    // Any setter, private ones included, makes a property writable, so properties
                    // with a private set are restored on read.
                    property.Writable = propertyInfo.GetSetMethod(true) != null;
                }
                // Only the declared property type is checked; a list of entities matches no
                // converter and is written inline.
                if (typeof(IBOMObject).IsAssignableFrom(property.PropertyType))
                {
                    property.Converter = new EntityReferenceConverter(property.PropertyType);
                }
                return property;
            }
        }

        private sealed class EntityReferenceConverter : JsonConverter
        {
            private const string ReferenceName = "$entity";
            private readonly Type _type;

            public EntityReferenceConverter(Type type)
            {
                _type = type;
            }

            public override bool CanConvert(Type objectType)
            {
                return _type.IsAssignableFrom(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                var entity = (IBOMObject)value;
                // Ids are given on save when Id <= 0, so a referenced object with Id 7 is written
                // {"$entity":7}.
                if (entity.Id > 0)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName(ReferenceName);
                    writer.WriteValue(entity.Id);
                    writer.WriteEndObject();
                }
                else
                {
                    // The same serializer is used, so references nested inside the inline object
                    // still become ids.
                    JObject inline = JObject.FromObject(value, serializer);
                    if (value.GetType() != _type)
                    {
                        // Json.NET reads "$type" at the start of an object, hence AddFirst, so
                        // ToObject in ReadJson can create the derived type.
                        inline.AddFirst(new JProperty("$type", value.GetType().FullName + ", " + value.GetType().Assembly.GetName().Name));
                    }
                    inline.WriteTo(writer);
                }
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                if (reader.TokenType == JsonToken.Null)
                {
                    return null;
                }
                var token = JObject.Load(reader);
                var reference = token[ReferenceName];
                if (reference != null)
                {
                    // The declared type and the id choose the row; two references to one id yield
                    // the session's single tracked instance, or null when no row is stored.
                    return _session.Get(_type, (int)reference);
                }
                return token.ToObject(objectType, serializer);
            }
        }
    }
}
