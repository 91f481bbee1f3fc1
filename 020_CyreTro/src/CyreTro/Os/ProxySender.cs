/*
 * A per-device view of a ServiceSender that exposes only its metadata watchable; Device and
 * Dispose come from the Proxy base.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxySender : Proxy<ServiceSender>, IProxySender
    {
        public ProxySender(ServiceSender aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<ISenderMetadata> Metadata => service.Metadata;

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
