using System;
using Newtonsoft.Json;

namespace CyreTro.Qobuz
{
    /// <summary>
    /// Reads a whole number, giving 0 for a negative or missing value; for example -5 gives 0 and
    /// 300 stays 300.
    /// </summary>
    public class NotNegativeJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(long);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = reader.Value == null ? 0 : Convert.ToInt64(reader.Value);
            return value > 0 ? value : 0;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value);
        }
    }
}
