using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;

using meldaTo;

using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// Publishes NoRoom until a room arrives, then one of NoSource, Available or NoFirmwareSupport
    /// each time the selected room's sources change.
    /// </summary>
    internal abstract class DeviceCapabilityWatcher : IDeviceCapabilityWatcher, IDisposable
    {
        public DeviceCapabilityWatcher(ILog log, IObservable<IStandardRoom> observableRoom, SourceSelectionPolicyDelegate sourceSelectionPolicy)
        {
            this.log = log;
            this.sourceSelectionPolicy = sourceSelectionPolicy;

            // A BehaviorSubject so late subscribers get the latest state straight away, and so
            // CurrentState can read it synchronously.
            observableState = new BehaviorSubject<EDeviceSupportState>(EDeviceSupportState.NoRoom);
            roomSubscription = observableRoom
                .DistinctUntilChanged()
                .Subscribe(this.OnRoomChanged);
        }

        public IObservable<EDeviceSupportState> State => observableState;

        public ITopologyGroup CurrentDevice { get; private set; }

        protected EDeviceSupportState CurrentState => observableState.Value;

        /// <summary>
        /// Every category of device capabilities will need to implement this.
        /// The base class does the management of trawling through the devices in a room and
        /// locating a candidate for a device that supports the desired capabilities.
        /// Once a device has been found, this class is then queried to determine whether the
        /// device really does support the capabilities.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        protected abstract bool DoesDeviceHaveCapabilities(ITopologyGroup device);

        private void OnRoomChanged(IStandardRoom incomingRoom)
        {
            // A null room maps to the empty id, so going from no room to no room again is treated
            // as no change.
            string incomingRoomId = incomingRoom?.Id ?? string.Empty;

            // Opt out of any incidental resubscriptions.
            if (incomingRoomId == currentRoomId)
            {
                return;
            }

            currentRoomId = incomingRoomId;

            // The old room's watcher must go before the new one is made, or a late source callback
            // from the old room could overwrite the new room's state.
            sourceWatcher?.Dispose();
            sourceWatcher = null;

            // Cleared so subclasses never report the previous room's device while the new sources
            // are still unknown.
            CurrentDevice = null;

            if (incomingRoom == null)
            {
                observableState.OnNext(EDeviceSupportState.NoRoom);
                return;
            }

            Action<IEnumerable<ITopologySource>> sourceAction = this.OnRoomSourcesChanged;
            // The watcher is expected to call back with the current sources, which sets the state;
            // until then the last published state stays in place.
            sourceWatcher = incomingRoom.Sources.CreateWatcher(sourceAction);
        }

        private void OnRoomSourcesChanged(IEnumerable<ITopologySource> sources)
        {
            // Reset first so that a NoSource result leaves no stale device behind.
            CurrentDevice = null;

            ITopologySource source = sourceSelectionPolicy(sources);

            if (source == null)
            {
                observableState.OnNext(EDeviceSupportState.NoSource);
                return;
            }

            // The device checked is the group that owns the chosen source, not the room itself.
            CurrentDevice = source.Group;
            bool supportedByDevice = this.DoesDeviceHaveCapabilities(CurrentDevice);

            if (supportedByDevice)
            {
                observableState.OnNext(EDeviceSupportState.Available);
            }
            else
            {
                observableState.OnNext(EDeviceSupportState.NoFirmwareSupport);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            // The room subscription is dropped first so that no new source watcher can be created
            // after the current one is disposed.
            roomSubscription.Dispose();

            sourceWatcher?.Dispose();
            sourceWatcher = null;
        }

        #endregion

        private readonly ILog log;
        private readonly IDisposable roomSubscription;
        private readonly SourceSelectionPolicyDelegate sourceSelectionPolicy;

        private readonly BehaviorSubject<EDeviceSupportState> observableState;

        private string currentRoomId; // Used to detect changes in the ID of the selected room.

        private IDisposable sourceWatcher;
    }
}
