using System;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Reads a property or list item declared as an interface by building the concrete class T;
    /// writing serialises the value as it is.
    /// </summary>
    public class ConcreteTypeJsonConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType.IsAssignableFrom(typeof(T));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<T>(reader);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
    }
}
