using System;
using System.Threading;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A device as an injector (discovery, or the mock network) builds it: its services, each
    /// registered under the proxy type it hands out.
    /// </summary>
    public interface IInjectorDevice : IDisposable
    {
        ITopologyNetwork Network { get; }
        string Udn { get; }

        /// <summary>
        /// True when the device holds a service for proxy type T.
        /// </summary>
        bool HasService(Type aProxyType);

        /// <summary>
        /// Gives aDevice a proxy onto the service registered for T; see IDevice.Create.
        /// </summary>
        void Create<T>(Action<T> aCallback, IDevice aDevice, CancellationToken aCancellationToken) where T : IProxy;

        /// <summary>
        /// Waits for the work the device's services have in hand. True when there was none, so
        /// the device was already settled.
        /// </summary>
        bool Wait();
    }
}
