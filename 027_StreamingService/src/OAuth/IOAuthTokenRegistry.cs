using System;
using System.Collections.Generic;

using CyreTro.MediaEndpoint.Support;

namespace StreamingService.OAuth
{
    /// <summary>
    /// Holds each OAuth service's tokens, stores them and tells of changes.
    /// </summary>
    public interface IOAuthTokenRegistry
    {
        void RegisterService(string serviceId, IOAuthLoginHandler handler, IOAuthTokenFactory factory);
        IObservable<IEnumerable<OAuthTokenDetails>> AvailableTokens(string serviceId);
        void Register(IOAuthToken token);
        void Remove(string serviceId, string tokenId);
        void RemoveAll(string serviceId);
        IObservable<IOAuthToken> Observe(OAuthTokenDetails token);
    }
}
