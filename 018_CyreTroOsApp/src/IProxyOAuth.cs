using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's OAuth service, which keeps the streaming services' tokens. Tokens are
    /// sent encrypted under the device's public key.
    /// </summary>
    public interface IProxyOAuth : IProxy
    {
        IEnumerable<string> SupportedServiceIds { get; }
        IWatchable<uint> UpdateId { get; }
        IWatchable<string> PublicKey { get; }
        IWatchable<IServiceStatus> ServiceStatus { get; }
        Task<IServiceStatus> GetServiceStatus();
        Task SetToken(string serviceId, string tokenId, string token, bool isLongLived);
        Task ClearToken(string serviceId, string tokenId);
        Task ClearShortLivedToken(string serviceId, string tokenId);
        Task ClearLongLivedToken(string serviceId, string tokenId);
        Task ClearShortLivedTokens(string serviceId);
        Task ClearLongLivedTokens(string serviceId);
        Task ClearAllTokens(string serviceId);
    }
}
