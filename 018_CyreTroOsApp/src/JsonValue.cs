using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A JSON value: a JsonString, JsonObject or JsonArray, or else a literal (number, true, false,
    /// null) kept as read. Strings and bools convert to it, so they can be added to objects as they
    /// are.
    /// </summary>
    public class JsonValue
    {
        private readonly JToken iLiteral;

        internal JsonValue(JToken aLiteral)
        {
            iLiteral = aLiteral;
        }

        /// <summary>
        /// The value as compact JSON text.
        /// </summary>
        public string Serialise()
        {
            return Token().ToString(Formatting.None);
        }

        internal virtual JToken Token()
        {
            return iLiteral;
        }

        public static implicit operator JsonValue(string aValue)
        {
            return new JsonString(aValue);
        }

        public static implicit operator JsonValue(bool aValue)
        {
            return new JsonValue(new JValue(aValue));
        }
    }
}
