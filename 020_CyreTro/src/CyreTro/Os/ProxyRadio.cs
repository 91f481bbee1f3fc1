/*
 * A per-device view of a ServiceRadio that forwards the transport state, the channel snapshot and
 * each playback command to the shared service. The explicit members at the end expose the base
 * class's Device and Dispose.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxyRadio : Proxy<ServiceRadio>, IProxyRadio
    {
        public ProxyRadio(ServiceRadio aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<string> TransportState => service.TransportState;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => service.Snapshot;

        public Task Play() => service.Play();
        public Task Pause() => service.Pause();
        public Task Stop() => service.Stop();
        /// <summary>
        /// Absolute seeks take unsigned seconds, while relative seeks take a signed offset that can
        /// be negative.
        /// </summary>
        public Task SeekSecondAbsolute(uint aValue) => service.SeekSecondAbsolute(aValue);
        public Task SeekSecondRelative(int aValue) => service.SeekSecondRelative(aValue);
        public Task SetChannel(string aUri, IMediaMetadata aMetadata) => service.SetChannel(aUri, aMetadata);

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
