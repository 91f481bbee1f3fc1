/*
 * A per-device view of a ServiceReceiver: transport state, the chosen sender, and the Play, Stop
 * and SetSender commands all go straight to the shared service.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxyReceiver : Proxy<ServiceReceiver>, IProxyReceiver
    {
        public ProxyReceiver(ServiceReceiver aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<string> TransportState => service.TransportState;
        public IWatchable<ISenderMetadata> Sender => service.Sender;

        public Task Play() => service.Play();
        public Task Stop() => service.Stop();
        /// <summary>
        /// Takes any ISenderMetadata, such as SenderMetadata.
        /// </summary>
        public Task SetSender(ISenderMetadata aSender) => service.SetSender(aSender);

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
