/*
 * Declares OAuth login contracts with two routes. In the browser route, GetLoginUrl starts the
 * login, TryParseRedirectUrl extracts a login code, and GetInitialToken exchanges that code for a
 * token. In the limited-input device route, BeginLimitedInputFlow returns a device code and a user
 * code, and PollForToken is called with the device code, returning a polling instruction alongside
 * any token. FetchAccessToken renews a token from a refresh token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public interface ILifPoller
    {
        Task<OAuthToken> Poll();
    }

    public interface IOAuthLoginHandler
    {
        IEnumerable<string> CookieDomains { get; }
        string GetLoginUrl();
        Task<ILimitedInputFlowResponse> BeginLimitedInputFlow(CancellationToken cancellationToken);
        bool TryParseRedirectUrl(Uri uri, out string loginCode);
        Task<OAuthToken> GetInitialToken(string loginCode, CancellationToken cancellationToken);
        Task<OAuthToken> FetchAccessToken(string refreshToken, CancellationToken token);
        Task<string> GetUsernameForToken(string accessToken, CancellationToken token);
        Task<(OAuth.EPollingInstruction instruction, OAuthToken token)> PollForToken(string deviceCode, CancellationToken cancellationToken);
    }

    public interface ILimitedInputFlowResponse
    {
        string DeviceCode { get; }
        string UserAuthCode { get; }
        string VerificationUrl { get; }
        /// <summary>
        /// Unsigned, so it can never be negative.
        /// </summary>
        uint ExpiresIn { get; }
    }
}
