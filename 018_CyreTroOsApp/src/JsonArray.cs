/*
 * Collects JSON values in the order they are added and turns them into a Newtonsoft JArray on
 * demand.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A JSON array.
    /// </summary>
    public class JsonArray : JsonValue
    {
        private readonly List<JsonValue> iItems = new List<JsonValue>();

        public JsonArray() : base(null)
        {
        }

        public void Add(JsonValue aValue)
        {
            iItems.Add(aValue);
        }

        internal override JToken Token()
        {
            // Null items are passed through as null instead of being dereferenced.
            return new JArray(iItems.Select(i => i?.Token()));
        }
    }
}
