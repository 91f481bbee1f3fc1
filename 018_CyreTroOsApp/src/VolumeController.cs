/*
 * Follows the device of the room's first root and exposes that device's Volume service as
 * room-level watchables. Whenever that device changes, the previous proxy holder is closed and, if
 * a device exists, a new one is opened. The open callback adds watchers for mute, volume and limit
 * and sets HasVolume; the close callback clears HasVolume and releases those watchers. Commands go
 * to the open proxy and are dropped while there is none.
 */
using System;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A room's volume: that of the device of its first root group. HasVolume is false while the
    /// room has no root or the device has no Volume service.
    /// </summary>
    internal class VolumeController : IVolumeController
    {
        private readonly Watchable<bool> iHasVolume;
        private readonly Watchable<bool> iMute;
        private readonly Watchable<uint> iVolume;
        private readonly Watchable<uint> iVolumeLimit;
        private readonly IDisposable iRootWatcher;
        private ProxyHolder<IProxyVolume> iProxy;

        public VolumeController(StandardRoom aRoom)
        {
            Id = aRoom.Id;
            Name = aRoom.Name;
            iHasVolume = new Watchable<bool>(aRoom.Network, "HasVolume", false);
            iMute = new Watchable<bool>(aRoom.Network, "Mute", false);
            iVolume = new Watchable<uint>(aRoom.Network, "Volume", 0);
            iVolumeLimit = new Watchable<uint>(aRoom.Network, "VolumeLimit", 0);
            // The last first-root device seen; a roots update that keeps the same first device
            // leaves the holder open.
            IDevice device = null;
            iRootWatcher = aRoom.Roots.CreateWatcher(aRoots =>
            {
                IDevice root = aRoots.FirstOrDefault()?.Device;
                if (root != device)
                {
                    device = root;
                    // Close runs before a new holder is created, so iProxy never holds more than
                    // one holder.
                    Close();
                    if (root != null)
                    {
                        // Shared by the open and close callbacks, so each close releases the
                        // watchers made by the matching open.
                        IDisposable watchers = null;
                        iProxy = new ProxyHolder<IProxyVolume>(root, aProxy =>
                        {
                            watchers = new System.Reactive.Disposables.CompositeDisposable(
                                aProxy.Mute.CreateWatcher(v => iMute.Update(v)),
                                aProxy.Volume.CreateWatcher(v => iVolume.Update(v)),
                                aProxy.VolumeLimit.CreateWatcher(v => iVolumeLimit.Update(v)));
                            iHasVolume.Update(true);
                        }, aProxy =>
                        {
                            iHasVolume.Update(false);
                            watchers.Dispose();
                        });
                    }
                }
            });
        }

        public string Id { get; }
        public string Name { get; }
        public IWatchable<bool> HasVolume => iHasVolume;
        /// <summary>
        /// A room can take part in zone volume exactly when it has volume.
        /// </summary>
        public IWatchable<bool> CanParticipateInZoneVolume => iHasVolume;
        public IWatchable<bool> Mute => iMute;
        public IWatchable<uint> Volume => iVolume;
        public IWatchable<uint> VolumeLimit => iVolumeLimit;

        /// <summary>
        /// Both the holder and its proxy may be absent, so each command does nothing unless a proxy
        /// is open.
        /// </summary>
        public void SetMute(bool aValue) => iProxy?.Proxy?.SetMute(aValue);
        public void VolumeInc() => iProxy?.Proxy?.VolumeInc();
        public void VolumeDec() => iProxy?.Proxy?.VolumeDec();

        private void Close()
        {
            iProxy?.Dispose();
            iProxy = null;
        }

        public void Dispose()
        {
            // The roots watcher is disposed first, so no later update can open a holder after
            // Close.
            iRootWatcher.Dispose();
            Close();
            iHasVolume.Dispose();
            iMute.Dispose();
            iVolume.Dispose();
            iVolumeLimit.Dispose();
        }
    }
}
