using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Reads a JSON value that is either one item or an array of items as a list of items; writes
    /// the list as an array.
    /// </summary>
    public class SingleValueOrArrayJsonConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type aObjectType)
        {
            return aObjectType == typeof(List<T>) || aObjectType == typeof(IList<T>) || aObjectType == typeof(IEnumerable<T>);
        }

        public override object ReadJson(JsonReader aReader, Type aObjectType, object aExistingValue, JsonSerializer aSerializer)
        {
            JToken token = JToken.Load(aReader);
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<T>>(aSerializer);
            }
            if (token.Type == JTokenType.Null)
            {
                return null;
            }
            return new List<T> { token.ToObject<T>(aSerializer) };
        }

        public override void WriteJson(JsonWriter aWriter, object aValue, JsonSerializer aSerializer)
        {
            aSerializer.Serialize(aWriter, aValue is IEnumerable<T> list ? new List<T>(list) : aValue);
        }
    }
}
