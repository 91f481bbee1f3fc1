/*
 * Holds the account details for a Tidal session and builds them from a JSON document that supplies
 * userId and countryCode. FromJsonStream parses the stream into a JObject and hands it to
 * FromJson, which marks the result as authenticated.
 */
using CyreTro.MediaEndpoint.Support;
using System.IO;
using CyreTro.Os.App;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;

namespace CyreTro.Tidal
{
    public class SessionLoggedOutException : Exception
    {
    }

    public class UnauthenticatedSessionException : Exception
    {
    }

    public class TidalCredentials : IStreamingServiceCredentials
    {
        public bool IsAuthenticated { get; set; }
        public string UserId { get; set; }
        public string CountryCode { get; set; }
        public ETidalCredentialType TokenType { get; set; }
        public string AccessToken { get; set; }

        public static TidalCredentials FromJsonStream(Stream jsonStream)
        {
            // Disposing the StreamReader also disposes jsonStream, so the caller cannot reuse the
            // stream after this call.
            using (StreamReader streamReader = new StreamReader(jsonStream))
            using (JsonTextReader textReader = new JsonTextReader(streamReader))
            {
                JObject json = JObject.Load(textReader);
                return FromJson(json);
            }
        }

        /// <summary>
        /// TokenType and AccessToken stay at their defaults, and a missing key yields a null UserId
        /// or CountryCode rather than an error.
        /// </summary>
        public static TidalCredentials FromJson(JObject json)
        {
            string userId = json.Value<string>("userId");
            string countryCode = json.Value<string>("countryCode");
            return new TidalCredentials
            {
                IsAuthenticated = true,
                UserId = userId,
                CountryCode = countryCode
            };
        }
    }
}
