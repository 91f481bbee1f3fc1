/*
 * A per-device view of a ServiceTime; both unsigned watchables, Seconds and Duration, are the
 * shared service's own instances.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxyTime : Proxy<ServiceTime>, IProxyTime
    {
        public ProxyTime(ServiceTime aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<uint> Seconds => service.Seconds;
        public IWatchable<uint> Duration => service.Duration;

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
