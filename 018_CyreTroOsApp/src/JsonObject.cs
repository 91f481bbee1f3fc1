using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A JSON object; its members enumerate in the order they were added, and reading a key that
    /// is not there gives null.
    /// </summary>
    public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
    {
        private readonly List<KeyValuePair<string, JsonValue>> iMembers = new List<KeyValuePair<string, JsonValue>>();

        public JsonObject() : base(null)
        {
        }

        public void Add(string aKey, JsonValue aValue)
        {
            iMembers.Add(new KeyValuePair<string, JsonValue>(aKey, aValue));
        }

        public JsonValue this[string aKey]
        {
            get { return iMembers.FirstOrDefault(m => m.Key == aKey).Value; }
        }

        public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
        {
            return iMembers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override JToken Token()
        {
            return new JObject(iMembers.Select(m => new JProperty(m.Key, m.Value?.Token())));
        }
    }
}
