/*
 * Exposes a device's Info watchables (metadata, metatext and details) by returning the shared
 * ServiceInfo's own instances.
 */
using System;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxyInfo : Proxy<ServiceInfo>, IProxyInfo
    {
        public ProxyInfo(ServiceInfo aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<IInfoMetadata> Metadata => service.Metadata;
        public IWatchable<IInfoMetatext> Metatext => service.Metatext;
        public IWatchable<IInfoDetails> Details => service.Details;

        /// <summary>
        /// Explicit members route IProxy.Device and IDisposable.Dispose to the Device and Dispose
        /// of the Proxy base.
        /// </summary>
        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
