/*
 * Tracks the pins service of whichever room is current and republishes its state and preset
 * snapshots as watchables. Each room change tears down the previous StandardRoomWatcherPins and
 * its value watchers. It then builds a new one only when a room exists and the Pins toggle is on.
 * That watcher's Enabled value drives an Rx pipeline that, through Switch, follows either the live
 * snapshot pair or a pair of NullSnapshots. Every observed change funnels into UpdatePinsState,
 * which must run on the watchable thread; it rebuilds PinsState and republishes the snapshots.
 * Delete, swap and set calls go to the current room's watcher, and failures are reported as
 * messenger notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using CyreTro.Os.App;
using meldaTo;
using Kazoo.Core.Adapters;

namespace Kazoo.Core.Pins
{
    /// <summary>
    /// Holds the full and sparse snapshots together, so that CombineLatest can hand both to one
    /// subscriber in a single value.
    /// </summary>
    struct SnapshotPair<T1, T2>
    {
        public SnapshotPair(T1 t1, T2 t2)
        {
            Snapshot = t1;
            SnapshotSparse = t2;
        }

        public T1 Snapshot { get; private set; }
        public T2 SnapshotSparse { get; private set; }
    }

    internal class PinsManager : IPinsManager, IDisposable
    {
        private readonly ILog log;
        private readonly ITagManager tagManager;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly Dictionary<string, IStandardRoom> rooms;
        /// <summary>
        /// Immutable state value; every change replaces the whole PinsState, so fields not being
        /// changed must be copied from state.Value.
        /// </summary>
        private readonly Watchable<PinsState> state;
        private readonly IWatchableThread thread;
        private readonly IDisposable roomWatcher;

        private StandardRoomWatcherPins stdRoomWatcherPins;
        private IDisposable stdRoomWatcherPinsWatcher;
        private IDisposable deviceCountWatcher;
        private IDisposable accountCountWatcher;
        private IDisposable accountMaxWatcher;
        private IDisposable cloudWatcher;
        private IDisposable accountEnabledWatcher;
        private IDisposable subscribedUdnWatcher;
        private PinsController pinsController;
        /// <summary>
        /// The published snapshot watchables; the currentSnapshot fields below hold the raw values
        /// from the room, which UpdateSnapshots may wrap before publishing.
        /// </summary>
        private Watchable<IWatchableSnapshot<IMediaPreset>> snapshot;
        private Watchable<IWatchableSnapshot<IMediaPreset>> snapshotSparse;
        private IWatchableSnapshot<IMediaPreset> currentSnapshot;
        private IWatchableSnapshot<IMediaPreset> currentSnapshotSparse;

        public PinsManager(IWatchableThread thread, ILog log, IWatchable<IModelRoom> currentRoom)
        {
            this.thread = thread;
            this.log = log.With("Kazoo.Core", "PinsManager");

            tagManager = new TagManager();

            rooms = new Dictionary<string, IStandardRoom>();
            cancellationTokenSource = new CancellationTokenSource();

            // Starting with NullSnapshots gives watchers a non-null snapshot before any room has
            // been seen.
            currentSnapshot = new NullSnapshot<IMediaPreset>();
            currentSnapshotSparse = new NullSnapshot<IMediaPreset>();

            snapshot = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "snapshot", currentSnapshot);
            snapshotSparse = new Watchable<IWatchableSnapshot<IMediaPreset>>(thread, "snapshotSparse", currentSnapshotSparse);

            state = new Watchable<PinsState>(thread, "state", new PinsState());

            // A missing model room is passed on as a null room, which takes the no-pins branch of
            // CreatePinsWatcher.
            roomWatcher = currentRoom.CreateWatcher(r => CreatePinsWatcher(r == null ? null : r.Room));
            pinsController = new PinsController(this);
        }

        public static bool PinsFeatureEnabled
        {
            get
            {
                // CanResolve is checked first, so an unregistered FeatureToggles reads as false
                // instead of failing to resolve.
                return Mvx.CanResolve<FeatureToggles>() && Mvx.Resolve<FeatureToggles>().Pins;
            }
        }

        public static bool AccountPinsFeatureEnabled
        {
            get
            {
                return Mvx.CanResolve<FeatureToggles>() && Mvx.Resolve<FeatureToggles>().AccountPins;
            }
        }

        public IWatchable<PinsState> State => state;

        public IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot => snapshot;

        public IWatchable<IWatchableSnapshot<IMediaPreset>> SnapshotSparse => snapshotSparse;

        public void SetEditMode(bool editMode)
        {
            // Scheduled onto the watchable thread, where the other PinsState updates also happen,
            // so the copy of state.Value is not interleaved with UpdatePinsState.
            thread.Schedule(() =>
            {
                state.Update(new PinsState(state.Value.Subscribing, state.Value.Available, editMode, state.Value.CountState, state.Value.AccountPinsAvailable, state.Value.CloudConnected, state.Value.SupportedModes, state.Value.SubscribedUdn));
            });
        }

        public void InvokePin(IMediaPreset pin)
        {
            // The preset's Uri is read through the tag manager's Pins.Uri tag for the log line
            // only.
            log.With("PinsManager", "InvokePin").Write("Invoking Pin with Uri: {0}", pin[tagManager.Pins.Uri].Value);
            pin.Play().ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    // Failure shows the innermost exception's message to the user; success
                    // produces no message.
                    Mvx.Resolve<IMvxMessenger>().Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.PinsInvokeFailure, t.Exception.GetBaseException().Message));
                }
            });
        }

        /// <summary>
        /// Forwards to the current room's pins watcher, which exists only while a room is selected
        /// and the Pins toggle is on. The continuation takes the manager's cancellation token, so
        /// it is skipped once that source is cancelled.
        /// </summary>
        public void DeletePin(UInt32 id) => stdRoomWatcherPins.Delete(id).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                log.With("PinsManager", "Delete").Write($"Failed to delete pin {id}.", t.Exception.GetBaseException());
                Mvx.Resolve<IMvxMessenger>().Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.PinsDeleteFailure));
            }
            else if (t.IsCompleted)
            {
                log.With("PinsManager", "Delete").Write($"Pin {id} was successfully deleted");
            }

        }, cancellationTokenSource.Token);

        /// <summary>
        /// The index and id of each pin are passed together to the room watcher; the outcome is
        /// only logged or notified, not returned to the caller.
        /// </summary>
        public void SwapPins(UInt32 index1, UInt32 id1, UInt32 index2, UInt32 id2) => stdRoomWatcherPins.Swap(index1, id1, index2, id2).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                log.With("PinsManager", "Swap").Write($"Failed to swap pin at {index1} with {index2}", t.Exception.GetBaseException());
                Mvx.Resolve<IMvxMessenger>().Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.PinsSwapFailure));
            }
            else if (t.IsCompleted)
            {
                log.With("PinsManager", "Swap").Write($"Pins {index1} and {index2} were successfully swapped.");
            }
        }, cancellationTokenSource.Token);

        public void SetPin(UInt32 index, String mode, String type, String uri, String title, String description, Boolean shuffle, String artworkUri) => stdRoomWatcherPins.Set(index, mode, type, uri, title, description, shuffle, artworkUri).ContinueWith(t =>
        {
            if (t.IsFaulted)
            {
                log.With("PinsManager", "Set").Write($"Failed to set pin at {index}", t.Exception.GetBaseException());
                Mvx.Resolve<IMvxMessenger>().Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.PinsSetFailure));
            }
            else if (t.IsCompleted)
            {
                log.With("PinsManager", "Set").Write($"Successfully set new pin at {index}");
            }
        }, cancellationTokenSource.Token);
        
        /// <summary>
        /// Only delegates; which metadata can be pinned is decided by PinsController.
        /// </summary>
        public Boolean CanPin(IMediaMetadata metadata) => pinsController.CanPin(metadata);

        /// <summary>
        /// Rebuilds all room-specific pin plumbing for a new room, or a null room. The order
        /// matters: the old subscriptions and the Rx pipeline are disposed before the
        /// StandardRoomWatcherPins they observe, so no callback reaches a disposed watcher.
        /// </summary>
        private void CreatePinsWatcher(IStandardRoom room)
        {
            // Clear the subscriptions to the room
            ClearSubscriptions();

            // Dispose the old standard room watcher pins, if exist
            stdRoomWatcherPinsWatcher?.Dispose();
            stdRoomWatcherPinsWatcher = null;

            stdRoomWatcherPins?.Dispose();
            stdRoomWatcherPins = null;

            if (room != null && PinsFeatureEnabled)
            {
                stdRoomWatcherPins = new StandardRoomWatcherPins(room, log);
                // Each Enabled value first refreshes PinsState and then picks the snapshot source.
                // Switch drops the previous inner sequence on every new Enabled value, so live
                // snapshots from an enabled period stop flowing once Enabled turns false.
                stdRoomWatcherPinsWatcher = stdRoomWatcherPins.Enabled.ToObservable()
                    .Select(enabled =>
                        {
                            UpdatePinsState();
                            if (enabled)
                            {
                                // Check if the watchers need to be created before subscribing
                                if (deviceCountWatcher == null)
                                {
                                    deviceCountWatcher = stdRoomWatcherPins.DevicePinCountSparse.CreateWatcher(count => UpdatePinsState());
                                }

                                if (accountCountWatcher == null)
                                {
                                    accountCountWatcher = stdRoomWatcherPins.AccountPinCountSparse.CreateWatcher(count => UpdatePinsState());
                                }

                                if (accountMaxWatcher == null)
                                {
                                    accountMaxWatcher = stdRoomWatcherPins.AccountMaxCount.CreateWatcher(_ => UpdatePinsState());
                                }

                                if (accountEnabledWatcher == null)
                                {
                                    accountEnabledWatcher = stdRoomWatcherPins.AccountPinsEnabled.CreateWatcher(_ => UpdatePinsState());
                                }

                                if (cloudWatcher == null)
                                {
                                    cloudWatcher = stdRoomWatcherPins.CloudConnected.CreateWatcher(_ => UpdatePinsState());
                                }

                                if (subscribedUdnWatcher == null)
                                {
                                    subscribedUdnWatcher = stdRoomWatcherPins.SubscribedUdn.CreateWatcher(_ => UpdatePinsState());
                                }

                                // Emits a new pair whenever either snapshot changes, once both
                                // have produced a value.
                                return stdRoomWatcherPins.Snapshot.ToObservable().CombineLatest(stdRoomWatcherPins.SnapshotSparse.ToObservable(), (arg1, arg2) => new SnapshotPair<IWatchableSnapshot<IMediaPreset>, IWatchableSnapshot<IMediaPreset>>(arg1, arg2));
                            }
                            else
                            {
                                // Clear subscriptions
                                ClearSubscriptions();

                                // Disabled service: the value watchers are dropped and a single
                                // pair of NullSnapshots is emitted, so consumers see empty pins
                                // instead of stale ones.
                                return Observable.Return<IWatchableSnapshot<IMediaPreset>>(new NullSnapshot<IMediaPreset>()).CombineLatest(Observable.Return<IWatchableSnapshot<IMediaPreset>>(new NullSnapshot<IMediaPreset>()), (arg1, arg2) => new SnapshotPair<IWatchableSnapshot<IMediaPreset>, IWatchableSnapshot<IMediaPreset>>(arg1, arg2));
                            }
                        })
                        .Switch()
                        .Subscribe(r =>
                            {
                                // Store the snapshots, and update the published snapshots
                                currentSnapshot = r.Snapshot;
                                currentSnapshotSparse = r.SnapshotSparse;
                                UpdateSnapshots();
                            });
            }
            else
            {
                // No room, or Pins off: the raw snapshots are reset here, and the UpdatePinsState
                // call below publishes them.
                currentSnapshot = new NullSnapshot<IMediaPreset>();
                currentSnapshotSparse = new NullSnapshot<IMediaPreset>();
            }

            // Update the state after a new stdRoomWatcherPins
            UpdatePinsState();
        }

        /// <summary>
        /// When Pins is on, AccountPins is off and the service is enabled, the snapshots are
        /// wrapped so that only Total changes. The full snapshot reports DeviceMaxCount and the
        /// sparse one the current device pin count. For example, a max of 6 with 2 pins set
        /// publishes Totals 6 and 2, with reads passed through unchanged. In every other case the
        /// raw snapshots are published.
        /// </summary>
        private void UpdateSnapshots()
        {
            var s = currentSnapshot;
            var ss = currentSnapshotSparse;
            if (PinsFeatureEnabled && !AccountPinsFeatureEnabled && (stdRoomWatcherPins?.Enabled.Value ?? false))
            {
                s = new DevicePinsWatchableSnapshot(currentSnapshot, (int)stdRoomWatcherPins.DeviceMaxCount);
                ss = new DevicePinsWatchableSnapshot(currentSnapshotSparse, (int)stdRoomWatcherPins.DevicePinCountSparse.Value);
            }

            snapshot.Update(s);
            snapshotSparse.Update(ss);
        }

        private void UpdatePinsState()
        {
            // Must be called on the watchable thread; this asserts it rather than rescheduling.
            thread.Assert();

            // Defaults published whenever the service is not both active and enabled: zero counts,
            // no account pins, no cloud, no modes and an empty UDN.
            var count = new PinCountState(0, 0, 0, 0);
            var accountPinsAvailable = false;
            var cloudConnected = false;
            IEnumerable<String> supportedModes = new string[0];
            var subscribedUdn = String.Empty;

            if (stdRoomWatcherPins != null && PinsFeatureEnabled)
            {
                // Subscribing indicates if the a subscription is occurring
                var subscribing = !stdRoomWatcherPins.Active.Value;

                // Available indicates if the Pins service is available (and if we have subscribed)
                var available = stdRoomWatcherPins.Enabled.Value;

                if (!subscribing && available)
                {
                    accountPinsAvailable = stdRoomWatcherPins.AccountPinsEnabled.Value;
                    cloudConnected = stdRoomWatcherPins.CloudConnected.Value;
                    supportedModes = stdRoomWatcherPins.SupportedModes;
                    // PinCountState takes device max, device count, account max and account count,
                    // in that order.
                    count = new PinCountState(stdRoomWatcherPins.DeviceMaxCount, stdRoomWatcherPins.DevicePinCountSparse.Value, stdRoomWatcherPins.AccountMaxCount.Value, stdRoomWatcherPins.AccountPinCountSparse.Value);
                    subscribedUdn = stdRoomWatcherPins.SubscribedUdn.Value;
                }

                // EditMode is carried over from the current state, because only SetEditMode
                // changes it.
                state.Update(new PinsState(subscribing, available, state.Value.EditMode, count, accountPinsAvailable, cloudConnected, supportedModes, subscribedUdn));
            }
            else
            {
                //The preset manager isn't always available
                state.Update(new PinsState(true, false, state.Value.EditMode, count, accountPinsAvailable, cloudConnected, supportedModes, subscribedUdn));
            }

            // Republishing snapshots here keeps the wrapped Totals in step with count changes,
            // since every count watcher calls this method.
            UpdateSnapshots();
        }

        /// <summary>
        /// Disposes the six per-value watchers and nulls each one, which is what lets
        /// CreatePinsWatcher recreate them later.
        /// </summary>
        private void ClearSubscriptions()
        {
            deviceCountWatcher?.Dispose();
            deviceCountWatcher = null;

            accountCountWatcher?.Dispose();
            accountCountWatcher = null;

            accountMaxWatcher?.Dispose();
            accountMaxWatcher = null;

            accountEnabledWatcher?.Dispose();
            accountEnabledWatcher = null;

            cloudWatcher?.Dispose();
            cloudWatcher = null;

            subscribedUdnWatcher?.Dispose();
            subscribedUdnWatcher = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases everything the manager created, including the watchables it publishes. The
        /// outer pipeline is disposed before the room watcher it observes, as in CreatePinsWatcher.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                cancellationTokenSource.Dispose();
                snapshot.Dispose();
                snapshotSparse.Dispose();

                ClearSubscriptions();
                stdRoomWatcherPinsWatcher?.Dispose();
                stdRoomWatcherPinsWatcher = null;

                stdRoomWatcherPins?.Dispose();
                stdRoomWatcherPins = null;

                pinsController?.Dispose();
                pinsController = null;

                roomWatcher.Dispose();
                state.Dispose();
            }
        }
        
        /// <summary>
        /// Wraps a snapshot with a replacement Total, passing reads through to the inner snapshot.
        /// The Total is fixed at construction, so a count change needs a new wrapper, which
        /// UpdateSnapshots provides.
        /// </summary>
        private class DevicePinsWatchableSnapshot : IWatchableSnapshot<IMediaPreset>
        {
            private readonly IWatchableSnapshot<IMediaPreset> snapshot;
            private int total;

            public DevicePinsWatchableSnapshot(IWatchableSnapshot<IMediaPreset> snapshot, int total)
            {
                this.snapshot = snapshot;
                this.total = total;
            }

            /// <summary>
            /// Reports no alphabetical index.
            /// </summary>
            public IEnumerable<UInt32> Alpha => null;
            public UInt32 Total => (UInt32)total;

            public void Read(UInt32 aIndex, UInt32 aCount, CancellationToken aCancellationToken, Action<IWatchableFragment<IMediaPreset>> aCallback)
            {
                snapshot.Read(aIndex, aCount, aCancellationToken, aCallback);
            }
        }
    }
}
