/*
 * Holds a string fixed at construction and writes it back out as a Newtonsoft JValue.
 */
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A JSON string.
    /// </summary>
    public class JsonString : JsonValue
    {
        public JsonString(string aValue) : base(null)
        {
            Value = aValue;
        }

        public string Value { get; }

        internal override JToken Token()
        {
            return new JValue(Value);
        }
    }
}
