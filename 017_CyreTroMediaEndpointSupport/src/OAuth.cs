/*
 * Holds the OAuth token and error types, plus helpers that build token-endpoint requests and
 * classify JSON replies. The two Construct methods build POST requests whose form body carries the
 * grant type, client id and scope, together with either a refresh token or a device code; the
 * client secret is added only when one is given. The JObject extension methods tell an error reply
 * (it has an "error" key) from a token reply (it has an "access_token" key) by key presence alone.
 */
using Newtonsoft.Json.Linq;

namespace CyreTro.MediaEndpoint.Support
{
    public class OAuthToken
    {
        public OAuthToken(string accessToken, uint expiry, string refreshToken)
        {
            this.AccessToken = accessToken;
            this.Expiry = expiry;
            this.RefreshToken = refreshToken;
        }

        public uint Expiry { get; }
        public string AccessToken { get; }
        public string RefreshToken { get; }

    }

    /// <summary>
    /// Carries the OAuth error code and description from an error reply, plus the raw reply text.
    /// Message shows only the first two, so callers must read FullResponse for the rest.
    /// </summary>
    public class OAuthResponseError : System.Exception {
        public OAuthResponseError(string error, string errorDescription, string fullResponse)
        {
            this.Error = error;
            this.ErrorDescription = errorDescription;
            this.FullResponse = fullResponse;
        }

        public string Error { get; }
        public string ErrorDescription { get; }
        public string FullResponse { get; }

        public override string Message
        {
            get { return string.Format("OAuthError: {0}.\n{1}.\n\nInspect exception for full response.", Error, ErrorDescription); }
        }
    }

    public static class OAuth
    {
        /// <summary>
        /// Outcome of one token poll, as read by LifPoller: Complete ends polling with a token,
        /// Failed raises an error, SlowDown lengthens the wait, and PollAgain keeps it.
        /// </summary>
        public enum EPollingInstruction : byte
        {
            Complete = 0,
            PollAgain,
            SlowDown,
            Failed
        }

        public const uint kMaxTokenBytes = 2048;

        public static class Parameters
        {
            public const string kParameterGrantType = "grant_type";
            public const string kParameterRefreshToken = "refresh_token";
            public const string kParameterDeviceCode = "device_code";
            public const string kParameterClientId = "client_id";
            public const string kParameterClientSecret = "client_secret";
            public const string kParameterScope = "scope";
            public const string kParameterInitialCode = "code";
            public const string kParameterRedirectUri = "redirect_uri";

            public const string kGrantTypeRefresh = "refresh_token";
            public const string kGrantTypeAuthorizationCode = "authorization_code";
            /// <summary>
            /// Grant type value sent when polling with a device code.
            /// </summary>
            public const string kGrantTypeDeviceCode = "urn:ietf:params:oauth:grant-type:device_code";
        }

        public static class ResponseFields
        {
            public const string kTokenResponseFieldType = "token_type";
            public const string kTokenResponseFieldExpiry = "expires_in";
            public const string kTokenResponseFieldAccessToken = "access_token";
            public const string kTokenResponseFieldRefreshToken = "refresh_token";

            public const string kErrorResponseFieldError = "error";
            public const string kErrorResponseFieldErrorDescription = "error_description";

            // LIF-specific poll responses
            public const string kErrorResponseKeepPolling = "authorization_pending";
            public const string kErrorResponseSlowPollingDown = "slow_down";
        }

        /// <summary>
        /// refreshToken, clientId and scope must not be null, because AddToRequestBody rejects null
        /// values with ArgumentException; empty strings are accepted and sent as they are.
        /// </summary>
        public static IRestRequest ConstructRefreshRequest(
           string refreshEndpoint,
           string refreshToken,
           string clientId,
           string clientSecret,
           string scope)
        {
            var request = RestRequest
                    .Post()
                    .WithUrl(refreshEndpoint)
                    .AddToRequestBody(Parameters.kParameterGrantType, Parameters.kGrantTypeRefresh)
                    .AddToRequestBody(Parameters.kParameterRefreshToken, refreshToken)
                    .AddToRequestBody(Parameters.kParameterClientId, clientId)
                    .AddToRequestBody(Parameters.kParameterScope, scope);

            // With a null or empty secret the field is left out entirely rather than sent empty.
            if (!string.IsNullOrEmpty(clientSecret))
            {
                request.AddToRequestBody(Parameters.kParameterClientSecret, clientSecret);
            }

            return request;
        }

        /// <summary>
        /// Same shape as the refresh request, but it uses the device-code grant and sends the
        /// device code where the refresh request sends the refresh token; the same null rules
        /// apply.
        /// </summary>
        public static IRestRequest ConstructLimitedInputFlowPollRequest(
           string pollEndpoint,
           string clientId,
           string clientSecret,
           string scope,
           string deviceCode)
        {
            var request = RestRequest
                    .Post()
                    .WithUrl(pollEndpoint)
                    .AddToRequestBody(Parameters.kParameterGrantType, Parameters.kGrantTypeDeviceCode)
                    .AddToRequestBody(Parameters.kParameterClientId, clientId)
                    .AddToRequestBody(Parameters.kParameterScope, scope)
                    .AddToRequestBody(Parameters.kParameterDeviceCode, deviceCode);

            if (!string.IsNullOrEmpty(clientSecret))
            {
                request.AddToRequestBody(Parameters.kParameterClientSecret, clientSecret);
            }

            return request;
        }

        /// <summary>
        /// True whenever the "error" key exists, whatever its value. A reply that holds both keys
        /// counts as an error and as a refresh reply.
        /// </summary>
        public static bool IsErrorResponse(this JObject json)
        {
            return json.ContainsKey(ResponseFields.kErrorResponseFieldError);
        }

        public static bool IsRefreshResponse(this JObject json)
        {
            return json.ContainsKey(ResponseFields.kTokenResponseFieldAccessToken);
        }
    }
}
