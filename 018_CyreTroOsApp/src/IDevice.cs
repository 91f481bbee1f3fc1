using System;
using System.Threading;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A device on the topology network, identified by its UDN, that hands out proxies onto its
    /// services.
    /// </summary>
    public interface IDevice
    {
        string Udn { get; }

        /// <summary>
        /// Subscribes to the device's service of proxy type T and calls back on the network thread
        /// with a new proxy once the subscription is complete. The callback is not called if the
        /// token is cancelled first, or if the device is removed first. Must be called on the
        /// network thread; the caller disposes the proxy.
        /// </summary>
        void Create<T>(Action<T> aCallback, CancellationToken aCancellationToken) where T : IProxy;
    }
}
