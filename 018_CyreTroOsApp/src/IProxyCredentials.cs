using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Credentials service.
    /// </summary>
    public interface IProxyCredentials : IProxy
    {
        /// <summary>
        /// Calls back on the network thread with a subscription to the credentials stored under
        /// aId (a streaming service's id).
        /// </summary>
        void Create(string aId, Action<ICredentialsSubscription> aCallback);
    }
}
