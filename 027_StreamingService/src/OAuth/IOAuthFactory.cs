using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace StreamingService.OAuth
{
    /// <summary>
    /// Knows the OAuth services and makes their logins and credentials subscriptions.
    /// </summary>
    public interface IOAuthFactory
    {
        void AddService(string serviceId, IOAuthLoginHandler handler);
        bool IsServiceSupported(string serviceId);
        ICredentialsSubscription CreateCredentialsSubscription(string serviceId, IProxyOAuth proxyOAuth);
        IOAuthLogin CreateLogin(string serviceId);
    }
}
