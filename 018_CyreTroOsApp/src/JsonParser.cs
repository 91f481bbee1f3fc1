/*
 * Converts JSON text into the app's JsonValue tree by reading it into Newtonsoft tokens and
 * walking them recursively.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Reads JSON text into JsonValues. Strings stay strings, dates included. Malformed text
    /// throws a JsonException.
    /// </summary>
    public static class JsonParser
    {
        public static JsonValue Parse(string aJson)
        {
            // DateParseHandling.None stops the reader from turning date-like strings into DateTime
            // values, which is what keeps them as JsonString.
            using (var reader = new JsonTextReader(new StringReader(aJson)) { DateParseHandling = DateParseHandling.None })
            {
                return From(JToken.ReadFrom(reader));
            }
        }

        private static JsonValue From(JToken aToken)
        {
            // For example, {"a":[1,"x"]} becomes a JsonObject whose "a" is a JsonArray holding a
            // JsonValue over 1 and a JsonString "x". Numbers, booleans and null stay wrapped as
            // their tokens.
            switch (aToken)
            {
                case JObject o:
                    var obj = new JsonObject();
                    foreach (var property in o.Properties())
                    {
                        obj.Add(property.Name, From(property.Value));
                    }
                    return obj;
                case JArray a:
                    var array = new JsonArray();
                    foreach (var item in a)
                    {
                        array.Add(From(item));
                    }
                    return array;
                default:
                    return aToken.Type == JTokenType.String ? new JsonString((string)aToken) : new JsonValue(aToken);
            }
        }
    }
}
