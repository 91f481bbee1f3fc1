/*
 * A per-device view of a ServiceTransport. The state, repeat, shuffle and capability flags are the
 * service's own watchables, and each command returns the service's task, so all proxies on one
 * device see the same values.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    public class ProxyTransport : Proxy<ServiceTransport>, IProxyTransport
    {
        public ProxyTransport(ServiceTransport aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<string> TransportState => service.TransportState;
        public IWatchable<bool> Repeat => service.Repeat;
        public IWatchable<bool> Shuffle => service.Shuffle;
        /// <summary>
        /// CanPause, CanSeek, CanNext and CanPrev are read-only here; no command on this proxy sets
        /// them.
        /// </summary>
        public IWatchable<bool> CanPause => service.CanPause;
        public IWatchable<bool> CanSeek => service.CanSeek;
        public IWatchable<bool> CanNext => service.CanNext;
        public IWatchable<bool> CanPrev => service.CanPrev;

        public Task Play() => service.Play();
        public Task Pause() => service.Pause();
        public Task Stop() => service.Stop();
        public Task Previous() => service.Previous();
        public Task Next() => service.Next();
        /// <summary>
        /// SeekSecondAbsolute takes unsigned seconds, while SeekSecondRelative takes a signed
        /// offset that can be negative.
        /// </summary>
        public Task SeekSecondAbsolute(uint aValue) => service.SeekSecondAbsolute(aValue);
        public Task SeekSecondRelative(int aValue) => service.SeekSecondRelative(aValue);
        public Task SetRepeat(bool aValue) => service.SetRepeat(aValue);
        public Task SetShuffle(bool aValue) => service.SetShuffle(aValue);

        /// <summary>
        /// Explicit members expose the base class's Device and Dispose through IProxy and
        /// IDisposable.
        /// </summary>
        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
