/*
 * Combines a volume controller for the sender's room with one controller per listening room. Every
 * shown value comes from the sender room's controller. Each mute or step command goes to that
 * controller first and then to each listener. The listener controllers are rebuilt whenever the
 * listener list changes, and the old set is disposed first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The volume of a sender's room and its listeners together: it shows the sender room's
    /// volume and mute, and changes go to every room.
    /// </summary>
    internal class ZoneVolumeController : IVolumeController
    {
        private readonly IVolumeController iMaster;
        private readonly IDisposable iListenersWatcher;
        private List<IVolumeController> iListeners = new List<IVolumeController>();

        public ZoneVolumeController(IZoneSender aSender)
        {
            iMaster = aSender.Room.CreateVolumeController();
            iListenersWatcher = aSender.Listeners.CreateWatcher(aRooms =>
            {
                // Old listener controllers are disposed before new ones are made, so this object
                // holds at most one controller per listening room.
                DisposeListeners();
                iListeners = aRooms.Select(r => r.CreateVolumeController()).ToList();
            });
        }

        public string Id => iMaster.Id;
        public string Name => iMaster.Name;
        public IWatchable<bool> HasVolume => iMaster.HasVolume;
        public IWatchable<bool> CanParticipateInZoneVolume => iMaster.HasVolume;
        public IWatchable<bool> Mute => iMaster.Mute;
        public IWatchable<uint> Volume => iMaster.Volume;
        public IWatchable<uint> VolumeLimit => iMaster.VolumeLimit;

        /// <summary>
        /// Built anew on each use, so commands always reach the current listener controllers, with
        /// the sender room's first.
        /// </summary>
        private IEnumerable<IVolumeController> All => new[] { iMaster }.Concat(iListeners);

        public void SetMute(bool aValue)
        {
            foreach (IVolumeController controller in All)
            {
                controller.SetMute(aValue);
            }
        }

        public void VolumeInc()
        {
            foreach (IVolumeController controller in All)
            {
                controller.VolumeInc();
            }
        }

        public void VolumeDec()
        {
            foreach (IVolumeController controller in All)
            {
                controller.VolumeDec();
            }
        }

        private void DisposeListeners()
        {
            foreach (IVolumeController controller in iListeners)
            {
                controller.Dispose();
            }
        }

        public void Dispose()
        {
            // The watcher is disposed first, so no late list update can create controllers after
            // they have been disposed.
            iListenersWatcher.Dispose();
            DisposeListeners();
            iMaster.Dispose();
        }
    }
}
