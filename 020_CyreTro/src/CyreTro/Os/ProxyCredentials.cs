using System;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Proxy onto a device's Credentials service; every member forwards to the shared
    /// ServiceCredentials.
    /// </summary>
    public class ProxyCredentials : Proxy<ServiceCredentials>, IProxyCredentials
    {
        public ProxyCredentials(ServiceCredentials aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        public void Create(string aId, Action<ICredentialsSubscription> aCallback) => service.Create(aId, aCallback);

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
