/*
 * A per-device view of a ServicePins that keeps no state of its own. Every property returns the
 * service's own value or watchable, and every command returns the service's task, so all proxies
 * onto one service share the same state. SnapshotSparse is the snapshot built without empty slots,
 * as ServicePinsMock shows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// Proxy onto a device's Pins service; every member forwards to the shared ServicePins.
    /// </summary>
    public class ProxyPins : Proxy<ServicePins>, IProxy
    {
        public ProxyPins(ServicePins aService, IDevice aDevice)
            : base(aService, aDevice)
        {
        }

        public IWatchable<uint> DeviceCountSparse => service.DeviceCountSparse;
        public IWatchable<uint> AccountCountSparse => service.AccountCountSparse;
        public IWatchable<bool> AccountPinsEnabled => service.AccountPinsEnabled;
        public IWatchable<bool> CloudConnected => service.CloudConnected;
        public IWatchable<uint> AccountMax => service.AccountMax;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => service.Snapshot;
        public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse => service.SnapshotSparse;
        /// <summary>
        /// DeviceMax and SupportedModes are plain values with no change notification, unlike the
        /// watchables above.
        /// </summary>
        public uint DeviceMax => service.DeviceMax;
        public IReadOnlyCollection<string> SupportedModes => service.SupportedModes;

        /// <summary>
        /// InvokeId takes a pin id, while InvokeIndex takes a slot position.
        /// </summary>
        public Task InvokeId(uint aId) => service.InvokeId(aId);
        public Task InvokeIndex(uint aIndex) => service.InvokeIndex(aIndex);
        public Task Set(uint aIndex, string aMode, string aType, string aUri, string aTitle, string aDescription, bool aShuffle, string aArtworkUri)
            => service.Set(aIndex, aMode, aType, aUri, aTitle, aDescription, aShuffle, aArtworkUri);
        public Task Delete(uint aId) => service.Delete(aId);
        /// <summary>
        /// Both slot positions and the ids in them are passed through unchanged.
        /// </summary>
        public Task Swap(uint aIndex1, uint aId1, uint aIndex2, uint aId2) => service.Swap(aIndex1, aId1, aIndex2, aId2);

        /// <summary>
        /// These explicit members are needed because the class implements IProxy directly rather
        /// than through a pins-specific interface.
        /// </summary>
        IDevice IProxy.Device => Device;
        void IDisposable.Dispose() => Dispose();
    }
}
