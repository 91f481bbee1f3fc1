using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace StreamingService.OAuth
{
    /// <summary>
    /// One OAuth sign-in: through a login page and its redirect, or through a device code.
    /// </summary>
    public interface IOAuthLogin : IDisposable
    {
        IEnumerable<string> CookieDomains { get; }
        Task<LimitedInputFlowDetails> BeginLimitedInputFlow();
        string GetLoginUrl();
        RedirectUrlDetails TryParseRedirectUrl(Uri uri);
    }
}
