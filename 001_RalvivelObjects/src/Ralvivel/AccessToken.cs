/*
 * Holds an access token string and the server's timestamp, parsed from an object whose id type
 * string is accesstoken. LoadFromJson reaches it through the parser table.
 */
using Newtonsoft.Json.Linq;

using Ralvivel.Objects;

namespace Ralvivel
{
    internal class AccessToken : RalvivelObject
    {
        public const string kTypeString = "accesstoken";

        public static new class Fields
        {
            public const string Token = "token";
            public const string Timestamp = "time";
        }

        private AccessToken(Id id, string value, uint serverTimestamp)
            : base(id)
        {
            Value = value;
            ServerTimestamp = serverTimestamp;
        }

        public string Value { get; }
        public uint ServerTimestamp { get; }


        #region From
        public static AccessToken FromJson(Id id, JToken json)
        {
            if (json == null)
                return null;

            var value = json.Value<string>(Fields.Token);
            // The timestamp is kept as a uint, and a missing time key reads as 0.
            var timestamp = json.Value<uint>(Fields.Timestamp);
            return new AccessToken(id, value, timestamp);
        }
        #endregion
    }
}
