/*
 * Drives Tidal sign-in by OAuth in several ways: a browser login that uses a PKCE S256 code
 * challenge, a device (limited-input) flow that is polled until the user approves, token refresh,
 * and a username lookup for an access token. Each public method builds a request, sends it through
 * the injected IRestApi and parses the JSON body in a continuation that rethrows faults as their
 * base exception. The browser flow keeps state between calls. GetLoginUrl stores the verifier that
 * GetInitialToken later sends, so those two must be called in that order on the same instance.
 */
using CyreTro.MediaEndpoint.Support;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using CyreTro.Os.App;
using Newtonsoft.Json;
using static CyreTro.MediaEndpoint.Support.OAuth;
using System.Collections.Generic;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Concurrent browser logins on one instance share currentChallenge, so only the verifier for
    /// the most recent login URL is kept.
    /// </summary>
    public class TidalOAuthHandler : IOAuthLoginHandler
    {
        /// <summary>
        /// Pairs the random PKCE verifier with its SHA-256 digest in base64url form. The digest
        /// goes into the login URL and the verifier is sent at token exchange.
        /// </summary>
        private class CodeChallenge
        {
            public CodeChallenge(string value, string base64UrlEncodedSHA256)
            {
                Value = value;
                Base64UrlEncodedSHA256 = base64UrlEncodedSHA256;
            }

            public string Id => Hash.Create(Value).ToString();
            public string Value { get; }
            public string Base64UrlEncodedSHA256 { get; }
        }

        /// <summary>
        /// Client settings supplied at construction. LoginRedirectUrl is sent to the server and is
        /// also the prefix that TryParseRedirectUrl matches.
        /// </summary>
        public class Options
        {
            public Options(string clientId, string clientSecret, string scope, string loginRedirectUrl)
            {
                ClientId = clientId;
                ClientSecret = clientSecret;
                Scope = scope;
                LoginRedirectUrl = loginRedirectUrl;
            }

            public string Scope { get; }
            public string ClientId { get; }
            public string ClientSecret { get; }
            public string LoginRedirectUrl { get; }
        }

        private const string kLoginStagingBaseUri = "https://login.stage.tidal.com";
        private const string kLoginProductionBaseUri = "https://login.tidal.com";
        /// <summary>
        /// Login URLs and CookieDomains are built from this value, which is the production host.
        /// </summary>
        public const string kLoginBaseUri = kLoginProductionBaseUri;
        /// <summary>
        /// Uri.Query includes the leading '?', so these characters are stripped before the query is
        /// parsed.
        /// </summary>
        private static readonly char[] kTrimChars = new char[] { '?', '#' };
        /// <summary>
        /// The set has exactly 64 characters, so any 6-bit value indexes one of them.
        /// </summary>
        private const string kVerifierChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

        private readonly IRestApi restApi;
        private readonly Options options;
        /// <summary>
        /// Holds the verifier from the last GetLoginUrl call and is null until then.
        /// GetInitialToken reads it as code_verifier.
        /// </summary>
        private string currentChallenge;

        public TidalOAuthHandler(IRestApi restApi, Options options)
        {
            this.restApi = restApi;
            this.options = options;
            currentChallenge = null;
        }

        public IEnumerable<string> CookieDomains => new[] { "https://tidal.com", kLoginBaseUri };

        /// <summary>
        /// Refreshes the token using a stored refresh token. ConstructRefreshRequest comes from the
        /// statically imported OAuth helpers and targets the relative path oauth2/token.
        /// </summary>
        public Task<OAuthToken> FetchAccessToken(string refreshToken, CancellationToken cancellationToken)
        {
            IRestRequest request = ConstructRefreshRequest("oauth2/token", refreshToken, options.ClientId, options.ClientSecret, options.Scope);
            // Because of NotOnCanceled, a canceled request cancels the returned task instead of
            // running the parser on it.
            return restApi.ExecuteRaw(request, cancellationToken, true)
                .ContinueWith(t =>
                {
                    // Rethrowing the base exception gives callers the original error instead of an
                    // AggregateException wrapper.
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();
                    return ParseTokenResponse(t.Result);
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Makes two chained calls. GET sessions yields the userId for the token, which fills the
        /// {userId} placeholder of the users request, and that response's body gives the username.
        /// Unlike the login calls, these requests use absolute URLs built from
        /// TidalSessionOptions.kDefaultBaseUri.
        /// </summary>
        public Task<string> GetUsernameForToken(string accessToken, CancellationToken cancellationToken)
        {
            string authHeader = $"Bearer {accessToken}";
            IRestRequest sessionRequest = RestRequest.Get()
                .WithUrl(TidalSessionOptions.kDefaultBaseUri + "sessions")
                .AddHeader("Authorization", authHeader);
            IRestRequest userIdRequest = RestRequest.Get()
                .WithUrl(TidalSessionOptions.kDefaultBaseUri + "users/{userId}")
                .AddHeader("Authorization", authHeader);

            var sessionCheck = restApi.ExecuteRaw(sessionRequest, cancellationToken, true)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        throw t.Exception.GetBaseException();
                    }

                    return ParseSessionResponse(t.Result);
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            // The second request can only be sent after the first has produced the userId, so it
            // is started inside this continuation, which yields a Task<Task<string>>.
            var usernameCheck = sessionCheck.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    throw t.Exception.GetBaseException();
                }

                userIdRequest.AddUrlSegment("userId", t.Result);
                return restApi.ExecuteRaw(userIdRequest, cancellationToken, true)
                .ContinueWith(t2 =>
                {
                    if (t2.IsFaulted)
                    {
                        throw t2.Exception.GetBaseException();
                    }

                    return ParseUsernameResponse(t2.Result);
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            // Unwrap flattens the nested task so callers await the username directly, and a fault
            // or cancellation of either request surfaces on it.
            return usernameCheck.Unwrap();


        }

        /// <summary>
        /// Each call creates a fresh verifier and replaces currentChallenge, so a code returned for
        /// an earlier URL would be exchanged with the newer verifier. The lang parameter is the
        /// current culture's two-letter code, for example "en".
        /// </summary>
        public string GetLoginUrl()
        {
            CodeChallenge codeChallenge = GenerateCodeChallenge();
            currentChallenge = codeChallenge.Value;
            string url = $"{kLoginBaseUri}/authorize?response_type=code&redirect_uri={Uri.EscapeUriString(options.LoginRedirectUrl)}&client_id={options.ClientId}&lang={System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName}&restrictSignup=true&code_challenge={codeChallenge.Base64UrlEncodedSHA256}&code_challenge_method=S256";
            return url;
        }

        /// <summary>
        /// Starts the device flow. The parsed response supplies the device code that PollForToken
        /// expects.
        /// </summary>
        public Task<ILimitedInputFlowResponse> BeginLimitedInputFlow(CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Post()
                .WithUrl("oauth2/device_authorization")
                .AddToRequestBody("client_id", options.ClientId)
                .AddToRequestBody("scope", options.Scope);

            return restApi.ExecuteRaw(request, cancellationToken, true)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();
                    return ParseLimitedInputFlowResponse(t.Result);
                });
        }

        public bool TryParseRedirectUrl(Uri uri, out string loginCode)
        {
            string url = uri.AbsoluteUri;

            if (!url.StartsWith(options.LoginRedirectUrl))
            {
                loginCode = string.Empty;
                return false;
            }

            string query = uri.Query.TrimStart(kTrimChars);
            IDictionary<string, string> parameters = Lri.ParseQuery(query);

            if (!parameters.ContainsKey("code"))
            {
                loginCode = string.Empty;
                return false;
            }

            loginCode = parameters["code"];
            return true;
        }

        /// <summary>
        /// Exchanges a browser login code for tokens and sends the verifier stored by GetLoginUrl.
        /// If GetLoginUrl has not run on this instance, code_verifier is still null.
        /// </summary>
        public Task<OAuthToken> GetInitialToken(string loginCode, CancellationToken cancellationToken)
        {
            IRestRequest request = RestRequest.Post()
                .WithUrl("oauth2/token")
                .AddToRequestBody("code", loginCode)
                .AddToRequestBody("client_id", options.ClientId)
                .AddToRequestBody("scope", options.Scope)
                .AddToRequestBody("grant_type", "authorization_code")
                .AddToRequestBody("redirect_uri", options.LoginRedirectUrl)
                .AddToRequestBody("code_challenge_method", "S256")
                .AddToRequestBody("code_verifier", currentChallenge);

            return restApi.ExecuteRaw(request, cancellationToken, false)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();
                    return ParseTokenResponse(t.Result);
                }, cancellationToken, TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
        }

        /// <summary>
        /// Sends one poll for the device code and reports how to proceed instead of throwing on
        /// pending or slow-down answers. A token is returned only with Complete.
        /// </summary>
        public Task<(EPollingInstruction, OAuthToken)> PollForToken(string deviceCode, CancellationToken cancellationToken)
        {
            IRestRequest request = ConstructLimitedInputFlowPollRequest("oauth2/token", options.ClientId, options.ClientSecret, options.Scope, deviceCode);

            return restApi.ExecuteRaw(request, cancellationToken, false)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                        throw t.Exception.GetBaseException();
                    return ParsePollingResponse(t.Result);
                }, cancellationToken);
        }

        // JSON Deserialisation

        private OAuthToken ParseTokenResponse(IRawRestResponse response)
        {
            // An error body becomes an OAuthResponseError that carries the error code, the
            // description and the raw JSON. Otherwise the snake_case token fields are read.
            Func<JObject, OAuthToken> jsonDeserialiser = json =>
            {
                if (json.IsErrorResponse())
                {
                    string error = json.Value<string>("error");
                    string description = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, description, json.ToString());
                }
                string accessToken = json.Value<string>("access_token");
                string refreshToken = json.Value<string>("refresh_token");
                uint expiresIn = json.Value<uint>("expires_in");

                return new OAuthToken(accessToken, expiresIn, refreshToken);
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        private ILimitedInputFlowResponse ParseLimitedInputFlowResponse(IRawRestResponse response)
        {
            Func<JObject, ILimitedInputFlowResponse> jsonDeserialiser = json =>
            {
                if (json.IsErrorResponse())
                {
                    string error = json.Value<string>("error");
                    string description = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, description, json.ToString());
                }
                // The device-authorization response uses camelCase keys, unlike the snake_case
                // keys of the token responses.
                string deviceCode = json.Value<string>("deviceCode");
                string userCode = json.Value<string>("userCode");
                string verificationUrl = json.Value<string>("verificationUri");
                string verificationUrlWithAutoComplete = json.Value<string>("verificationUriComplete");
                uint expiresIn = json.Value<uint>("expiresIn");
                uint interval = json.Value<uint>("interval");

                return new TidalLimitedInputFlowResponse(deviceCode, userCode, verificationUrl, verificationUrlWithAutoComplete, expiresIn, interval);
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        private (EPollingInstruction, OAuthToken) ParsePollingResponse(IRawRestResponse response)
        {
            Func<JObject, (EPollingInstruction, OAuthToken)> jsonDeserialiser = json =>
            {
                if (json.IsErrorResponse())
                {
                    string error = json.Value<string>("error");
                    string description = json.Value<string>("error_description");

                    // authorization_pending and slow_down tell the caller to keep polling. Any
                    // other error code ends polling as Failed without an exception, and its
                    // description is not passed on.
                    if (error == "authorization_pending")
                        return (EPollingInstruction.PollAgain, null);
                    else if (error == "slow_down")
                        return (EPollingInstruction.SlowDown, null);
                    else
                        return (EPollingInstruction.Failed, null);
                }

                string accessToken = json.Value<string>("access_token");
                string refreshToken = json.Value<string>("refresh_token");
                uint expiresIn = json.Value<uint>("expires_in");

                return (EPollingInstruction.Complete, new OAuthToken(accessToken, expiresIn, refreshToken));
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        /// <summary>
        /// Extracts the userId that GetUsernameForToken puts into the users/{userId} request.
        /// </summary>
        private string ParseSessionResponse(IRawRestResponse response)
        {
            Func<JObject, string> jsonDeserialiser = json =>
            {
                if (json.IsErrorResponse())
                {
                    string error = json.Value<string>("error");
                    string description = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, description, json.ToString());
                }

                return json.Value<string>("userId");
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        private string ParseUsernameResponse(IRawRestResponse response)
        {
            Func<JObject, string> jsonDeserialiser = json =>
            {
                if (json.IsErrorResponse())
                {
                    string error = json.Value<string>("error");
                    string description = json.Value<string>("error_description");
                    throw new OAuthResponseError(error, description, json.ToString());
                }

                return json.Value<string>("username");
            };

            return ParseResponse(response, jsonDeserialiser);
        }

        /// <summary>
        /// Reads the whole body into a string, disposing the body stream, and then parses it.
        /// JObject.Load throws if the body is not a JSON object, and that exception faults the
        /// calling continuation.
        /// </summary>
        private T ParseResponse<T>(IRawRestResponse response, Func<JObject, T> jsonDeserialiser)
        {
            using (Stream responseBody = response.Body)
            using (StreamReader streamReader = new StreamReader(responseBody))
            {
                string responseString = streamReader.ReadToEnd();
                using (StringReader stringReader = new StringReader(responseString))
                using (JsonTextReader jsonTextReader = new JsonTextReader(stringReader))
                {
                    JObject json = JObject.Load(jsonTextReader);
                    return jsonDeserialiser(json);
                }
            }
        }

        /// <summary>
        /// Builds a PKCE pair from 32 random verifier characters. They are hashed as ASCII with
        /// SHA-256 and the hash is then base64url-encoded without padding.
        /// </summary>
        private CodeChallenge GenerateCodeChallenge()
        {
            string value = GenerateRandomString(32);

            byte[] bytes = Encoding.ASCII.GetBytes(value);
            Sha256Digest digest = new Sha256Digest();
            digest.BlockUpdate(bytes, 0, bytes.Length);
            byte[] hash = new byte[digest.GetDigestSize()];
            digest.DoFinal(hash, 0);
            string base64encodedHash = Convert.ToBase64String(hash);
            // Cutting at the first '=' drops the padding, and '+' and '/' become '-' and '_'. A
            // 32-byte hash gives 44 base64 characters ending in one '=', which leaves 43.
            string urlEncodedHash = base64encodedHash.Split('=')[0].Replace('+', '-').Replace('/', '_');

            return new CodeChallenge(value, urlEncodedHash);
        }

        /// <summary>
        /// Each random byte masked with 0x3F gives a value from 0 to 63. Since 256 is a multiple of
        /// 64, every character is equally likely. For example, byte 0xC5 (197) &amp; 0x3F is 5,
        /// which selects 'F'.
        /// </summary>
        private static string GenerateRandomString(int length)
        {
            byte[] randomBytes = new byte[length];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(randomBytes);
            }

            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
                chars[i] = kVerifierChars[randomBytes[i] & 0x3F];
            return new string(chars);
        }

    }
}
