/*
 * Turns a JSON object into an immutable status with an update id and a list of services, each with
 * its own tokens. FromJson builds everything at once, and the ToList calls mean the JSON is not
 * read again when Services or Tokens are enumerated. All field reads go through Value and List,
 * which give defaults for missing or null data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using Newtonsoft.Json.Linq;

namespace CyreTro.Os
{
    /// <summary>
    /// The service status an OAuth service reports, read from its JSON:
    /// {"updateId": 4, "services": [{"id": "tidal", "visible": true, "tokens": [{"id": "t1", "isLongLived": true}]}]}.
    /// Names are matched ignoring case; a missing list reads as empty, a missing value as 0 or
    /// false.
    /// </summary>
    public class ServiceStatus : IServiceStatus
    {
        private ServiceStatus(uint aUpdateId, IEnumerable<IOAuthServiceStatus> aServices)
        {
            UpdateId = aUpdateId;
            Services = aServices;
        }

        public uint UpdateId { get; }
        public IEnumerable<IOAuthServiceStatus> Services { get; }

        /// <summary>
        /// Example: {"updateId": 4, "services": [5, {"ID": "a"}]} gives UpdateId 4 and one service
        /// with Id "a", Visible false and no tokens. The element 5 is skipped because it is not an
        /// object.
        /// </summary>
        public static IServiceStatus FromJson(JObject aJson)
        {
            return new ServiceStatus(Value<uint>(aJson, "updateId"), List(aJson, "services").Select(s =>
                (IOAuthServiceStatus)new Service(Value<string>(s, "id"), Value<bool>(s, "visible"), List(s, "tokens").Select(t =>
                    (IOAuthTokenStatus)new Token(Value<string>(t, "id"), Value<bool>(t, "isLongLived"))).ToList())).ToList());
        }

        /// <summary>
        /// A missing field or JSON null gives default(T), which is null for string. A present value
        /// is converted by Newtonsoft's Value&lt;T&gt;, so a value that cannot convert throws, and
        /// FromJson throws with it.
        /// </summary>
        private static T Value<T>(JObject aJson, string aName)
        {
            JToken token = aJson.GetValue(aName, StringComparison.OrdinalIgnoreCase);
            return token == null || token.Type == JTokenType.Null ? default(T) : token.Value<T>();
        }

        private static IEnumerable<JObject> List(JObject aJson, string aName)
        {
            // Anything that is not an array reads as empty. OfType drops array elements that are
            // not objects.
            return (aJson.GetValue(aName, StringComparison.OrdinalIgnoreCase) as JArray)?.OfType<JObject>() ?? Enumerable.Empty<JObject>();
        }

        private class Service : IOAuthServiceStatus
        {
            public Service(string aId, bool aVisible, IEnumerable<IOAuthTokenStatus> aTokens)
            {
                Id = aId;
                Visible = aVisible;
                Tokens = aTokens;
            }

            public string Id { get; }
            public bool Visible { get; }
            public IEnumerable<IOAuthTokenStatus> Tokens { get; }
        }

        private class Token : IOAuthTokenStatus
        {
            public Token(string aId, bool aIsLongLived)
            {
                Id = aId;
                IsLongLived = aIsLongLived;
            }

            public string Id { get; }
            public bool IsLongLived { get; }
        }
    }
}
