/*
 * Holds no state of its own: Volume, Mute and VolumeLimit are the shared service's watchables, so
 * every proxy on one device observes the same values.
 */
using System;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Passes every volume property and command straight to the wrapped service.
    /// </summary>
    public class ProxyVolume : Proxy<ServiceVolume>, IProxyVolume
    {
        public ProxyVolume(ServiceVolume aService, IDevice aDevice) : base(aService, aDevice) { }

        public IWatchable<uint> Volume => service.Volume;
        public IWatchable<bool> Mute => service.Mute;
        public IWatchable<uint> VolumeLimit => service.VolumeLimit;

        /// <summary>
        /// Mute is set directly, but volume only moves by step through VolumeInc and VolumeDec;
        /// there is no absolute setter.
        /// </summary>
        public Task SetMute(bool aValue) => service.SetMute(aValue);
        public Task VolumeInc() => service.VolumeInc();
        public Task VolumeDec() => service.VolumeDec();

        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
