/*
 * Target for deserialising the token endpoint's JSON reply; the JsonProperty attributes map the
 * access_token and refresh_token fields onto these properties.
 */
using Newtonsoft.Json;

namespace CyreTro.Os.JalleNex.Authentication
{
    /// <summary>
    /// The token endpoint's answer.
    /// </summary>
    public class RefreshTokenResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }
    }
}
