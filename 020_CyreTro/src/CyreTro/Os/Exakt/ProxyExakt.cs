/*
 * Per-device proxy that exposes the owning Exakt service's watchable device list, and forwards the
 * explicit Device and Dispose members to the base Proxy.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Os.Exakt
{
    public class ProxyExakt : Proxy<ServiceExakt>, IProxyExakt
    {
        public ProxyExakt(ServiceExakt service, IDevice device) : base(service, device)
        { }

        public IWatchable<DeviceList> DeviceList => service.DeviceList;

        IDevice IProxy.Device => Device;

        void IDisposable.Dispose() => base.Dispose();
    }
}
