using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using StreamingService.OAuth;

namespace StreamingService
{
    /// <summary>
    /// Signs an OAuth service in (through a login page and its redirect, or a device code) and out.
    /// </summary>
    public interface IOAuthStreamingServiceHandler
    {
        IObservable<EOAuthLoginState> State { get; }
        IObservable<string> CurrentUsername { get; }
        IEnumerable<string> CookieDomains { get; }
        string GetLoginUrl();
        Task<LimitedInputFlowDetails> BeginLimitedInputFlow();
        RedirectUrlDetails TryParseRedirectUrl(Uri uri);
        Task Logout();
        Task SetLongLivedToken(string tokenId, string refreshToken);
        Task ForceRefreshToken();
    }
}
