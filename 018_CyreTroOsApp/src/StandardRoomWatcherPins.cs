/*
 * Follows the device of the room's first group and keeps a Pins proxy holder open on it, replacing
 * the holder whenever that device changes. When the proxy opens, the device's Udn is published and
 * Enabled turns true; when it closes, both are reset. Every count, snapshot and edit forwards
 * directly to the open proxy, so callers check Enabled before using them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches the pins of a room: those of the Pins service of its first group's device. Enabled
    /// (and Active) once that service is open; the counts and snapshots are the service's and are
    /// read only while enabled.
    /// </summary>
    public class StandardRoomWatcherPins : IDisposable
    {
        private readonly Watchable<bool> iEnabled;
        /// <summary>
        /// Empty while no Pins proxy is open; otherwise the Udn of the device that the open proxy
        /// belongs to.
        /// </summary>
        private readonly Watchable<string> iSubscribedUdn;
        private readonly IDisposable iGroupsWatcher;
        private ProxyHolder<ProxyPins> iPins;

        public StandardRoomWatcherPins(IStandardRoom aRoom, meldaTo.ILog aLog)
        {
            iEnabled = new Watchable<bool>(aRoom.Network, "Enabled", false);
            iSubscribedUdn = new Watchable<string>(aRoom.Network, "SubscribedUdn", string.Empty);
            // The last first-group device seen, kept in the closure so that group updates with the
            // same first device leave the open holder alone.
            IDevice device = null;
            iGroupsWatcher = aRoom.Groups.CreateWatcher(aGroups =>
            {
                // No groups yields a null device, which disposes the current holder and opens no
                // new one.
                IDevice first = aGroups.FirstOrDefault()?.Device;
                if (first == device)
                {
                    return;
                }
                device = first;
                // The old holder is disposed before the new one is created, so two holders never
                // exist at once.
                iPins?.Dispose();
                iPins = first == null ? null : new ProxyHolder<ProxyPins>(first, aPins =>
                {
                    // Uses first, which this holder captured, not the shared device variable that
                    // a later change overwrites.
                    iSubscribedUdn.Update(first.Udn);
                    iEnabled.Update(true);
                }, aPins =>
                {
                    iEnabled.Update(false);
                    iSubscribedUdn.Update(string.Empty);
                });
            });
        }

        public IWatchable<bool> Enabled => iEnabled;
        /// <summary>
        /// Active is the same watchable as Enabled.
        /// </summary>
        public IWatchable<bool> Active => iEnabled;
        public IWatchable<string> SubscribedUdn => iSubscribedUdn;
        private ProxyPins Pins => iPins.Proxy;
        public IWatchable<uint> DevicePinCountSparse => Pins.DeviceCountSparse;
        public IWatchable<uint> AccountPinCountSparse => Pins.AccountCountSparse;
        public IWatchable<uint> AccountMaxCount => Pins.AccountMax;
        public IWatchable<bool> AccountPinsEnabled => Pins.AccountPinsEnabled;
        public IWatchable<bool> CloudConnected => Pins.CloudConnected;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => Pins.Snapshot;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse => Pins.SnapshotSparse;
        public uint DeviceMaxCount => Pins.DeviceMax;
        public IReadOnlyCollection<string> SupportedModes => Pins.SupportedModes;

        public Task Delete(uint aId) => Pins.Delete(aId);
        public Task Swap(uint aIndex1, uint aId1, uint aIndex2, uint aId2) => Pins.Swap(aIndex1, aId1, aIndex2, aId2);
        public Task Set(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri)
            => Pins.Set(aIndex, aMode, aType, aUri, aTitle, aDescription, aShuffle, aArtworkUri);

        public void Dispose()
        {
            iGroupsWatcher.Dispose();
            iPins?.Dispose();
            iEnabled.Dispose();
            iSubscribedUdn.Dispose();
        }
    }
}
