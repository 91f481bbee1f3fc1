/*
 * Shows a list of pins (media presets) and lets the user select, delete, swap and toggle shuffle
 * on them, driven by the pins manager's state. The constructor watches room and pins state. Each
 * state update copies flags and counts into bindable properties. A change in IsAvailable or
 * EditMode re-subscribes to either the full or the sparse snapshot, and each new snapshot is
 * wrapped in a pager and virtual snapshot that become this view model's Snapshot. Selections live
 * in one list that is cleared whenever the snapshot changes or edit mode starts, and every
 * selection change makes the commands recheck CanExecute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.Pins.ViewModels
{
    public class PinsViewModel : SnapshotViewModel<IMediaPreset, NavigationParameters>, IPinsViewModel
    {
        private readonly IPinsManager pinsManager;
        private readonly IPinsController pinsController;
        private readonly IWatchableThread watchableThread;
        /// <summary>
        /// Selected entries in the order the user picked them. Swap uses the first two as its pair,
        /// and entries whose Pin is null count toward a swap but not toward NumberToDelete.
        /// </summary>
        private readonly List<PinSwapEntry> pinsSelected;
        /// <summary>
        /// Page size and cache size passed to each SnapshotPager built in SnapshotChanged.
        /// </summary>
        private const int kPageSize = 20;
        private const int kCacheSize = 20;
        private readonly IDisposable roomWatcher;
        private bool editMode;
        private bool available;
        private bool cloudConnected;
        private bool accountAvailable;
        private uint devicePinCount;
        private uint accountPinCount;
        private uint devicePinsMax;
        private uint accountPinsMax;
        private IDisposable watcher;
        private IDisposable pinsWatcher;
        private IDisposable accountPinsAvailableWatcher;
        private bool disposed;
        private SnapshotPager<IMediaPreset> pager;
        private VirtualSnapshot<IMediaPreset> virtualSnapshot;
        private bool hasRoom;
        private string unavailabilityHeader;


        public PinsViewModel(IModel model) : base(model)
        {
            this.pinsManager = model.PinsManager;
            this.watchableThread = model.WatchableThread;
            this.pinsSelected = new List<PinSwapEntry>();
            this.pinsController = new PinsController(pinsManager);

            // HasRoom follows whether the model currently has a room, which chooses the
            // unavailability header text.
            this.roomWatcher = model.Room.CreateWatcher(room =>
            {
                HasRoom = room.Room != null;
            });

            // Each pins state update sets IsAvailable and EditMode first, and their setters may
            // switch to a different snapshot before the counts below are copied.
            this.pinsWatcher = pinsManager.State.CreateWatcher(state =>
            {
                this.IsAvailable = state.Available;
                this.EditMode = state.EditMode;
                this.CloudConnected = state.CloudConnected;
                this.AccountPinsAvailable = state.AccountPinsAvailable;

                // In edit mode the counts use the maximum values. Otherwise they use the sparse
                // counts, which match the sparse snapshot watched outside edit mode.
                if (this.EditMode)
                {
                    this.DevicePinCount = state.CountState.DeviceMax;
                    this.AccountPinCount = state.CountState.AccountMax;
                }
                else
                {
                    this.DevicePinCount = state.CountState.DeviceSparse;
                    this.AccountPinCount = state.CountState.AccountSparse;
                }

                this.DevicePinsMax = state.CountState.DeviceMax;
                this.AccountPinsMax = state.CountState.AccountMax;
            });
            this.CommandSetEditMode = new MvxCommand<bool>(editMode => this.pinsManager.SetEditMode(editMode));
            this.CommandSelectPin = new MvxCommand<IMediaPreset>(preset => this.pinsManager.InvokePin(preset));
            this.CommandIndexSelected = new MvxCommand<PinSwapEntry>(entry =>
            {
                this.pinsSelected.Add(entry);
                this.WhenPinsSelectedChanges();
            });
            this.CommandIndexDeselected = new MvxCommand<PinSwapEntry>(entry =>
            {
                // Removal matches by Index, not by entry identity, so every entry for that slot is
                // dropped even if its pin differs.
                this.pinsSelected.RemoveAll(x => x.Index == entry.Index);
                this.WhenPinsSelectedChanges();
            });
            this.CommandDeleteSelected = new MvxCommand(() =>
            {
                // Takes the pin of every selected entry, then clears the selection so stale
                // indices aren't reused against the updated list.
                var pins = this.pinsSelected.Select(x => x.Pin).ToArray();
                this.pinsController.DeletePins(new List<IMediaPreset>(pins));
                this.pinsSelected.Clear();
                this.WhenPinsSelectedChanges();
            }, () => this.pinsSelected.Any(x => x.Pin != null));
            this.CommandSwapSelected = new MvxCommand(() =>
            {
                // The CanExecute below requires exactly two entries, so this assert only fires if
                // Execute is called without that check.
                Do.Assert(this.pinsSelected.Count == 2, string.Format("PinsViewModel: swap pins selected count != 2 : {0}", this.pinsSelected.Count));
                var first = this.pinsSelected[0];
                var second = this.pinsSelected[1];
                // Pairs each pin with its slot index in selection order; for example, selecting
                // slot 3 then slot 7 gives (3, pin at 3, 7, pin at 7).
                this.pinsController.Swap(new PinSwapPayload(first.Index, first.Pin, second.Index, second.Pin));
                this.pinsSelected.Clear();
                this.WhenPinsSelectedChanges();
            }, () =>
            {
                // Any count other than two never allows a swap. With exactly two, the controller
                // decides.
                if (this.pinsSelected.Count != 2)
                {
                    return false;
                }

                var first = this.pinsSelected[0];
                var second = this.pinsSelected[1];
                return this.pinsController.CanSwap(new PinSwapPayload(first.Index, first.Pin, second.Index, second.Pin));
            });
            this.CommandToggleShuffle = new MvxCommand<PinShuffleTogglePayload>(payload =>
            {
                Do.Assert(payload.Pin != null, "ToggleShuffle command was given a null pin.");
                this.pinsController.SetPin(payload.Index, payload.Pin, payload.NewShuffleState);
            }, payload => payload != null && payload.Pin != null && this.IsShuffleEnabled(payload.Pin));
            // Sets the header once at construction, because HasRoom's setter only refreshes it
            // when the value changes.
            this.UpdateUnavailabilityHeader();

            // Read once here, so later changes to the toggle are not picked up by this instance.
            this.AccountPinsFeatureEnabled = Mvx.Resolve<FeatureToggles>().AccountPins;
        }


        public override bool IsRoot => true;

        /// <summary>
        /// Entries without a pin are excluded, so an empty slot selected for a swap isn't counted
        /// as something to delete.
        /// </summary>
        public int NumberToDelete => this.pinsSelected.Count(x => x.Pin != null);

        internal IEnumerable<PinSwapEntry> SelectedEntries => this.pinsSelected;

        public bool AccountPinsFeatureEnabled { get; private set; }

        public bool IsAvailable
        {
            get { return this.available; }
            private set
            {
                // SetProperty returns true only when the value actually changed, so
                // re-subscription runs once per transition and not on every state update.
                if (this.SetProperty(ref this.available, value))
                {
                    this.SubscribeToManager(this.EditMode, value);
                }
            }
        }

        public bool HasRoom
        {
            get { return this.hasRoom; }
            private set
            {
                if (this.SetProperty(ref this.hasRoom, value))
                    this.UpdateUnavailabilityHeader();
            }
        }

        private void UpdateUnavailabilityHeader()
        {
            var localisedTextProvider = Mvx.Resolve<ILocalisedTextProvider>();
            // With a room present, the header says pins aren't supported. Without one, it says
            // there is no room.
            this.UnavailabilityHeader = HasRoom
                ? localisedTextProvider.Text("pins_unavailable_header_not_supported", "PinsViewModel ~~ Unavailability Header")
                : localisedTextProvider.Text("pins_unavailable_header_no_room", "PinsViewModel ~~ Unavailability Header");
        }

        public string UnavailabilityHeader
        {
            get { return this.unavailabilityHeader; }
            private set
            {
                this.SetProperty(ref this.unavailabilityHeader, value);
            }
        }

        public string UnavailabilityMessage =>
            Mvx.Resolve<ILocalisedTextProvider>().Text("pins_unavailable_message_not_supported", "PinsViewModel ~~ Unavailability Message");

        public bool AccountPinsAvailable
        {
            get { return this.accountAvailable; }
            private set
            {
                this.SetProperty(ref this.accountAvailable, value);
            }
        }

        public bool CloudConnected
        {
            get { return this.cloudConnected; }
            private set
            {
                this.SetProperty(ref this.cloudConnected, value);
            }
        }

        public bool EditMode
        {
            get { return this.editMode; }
            private set
            {
                if (this.SetProperty(ref this.editMode, value))
                {
                    this.SubscribeToManager(value, this.IsAvailable);
                }
            }
        }

        public uint DevicePinCount
        {
            // Reads as zero until a snapshot has been set, even if state has already reported a
            // value. SnapshotChanged raises change notices for the two pin counts once it sets
            // one.
            get { return this.Snapshot == null ? 0 : this.devicePinCount; }
            private set
            {
                this.SetProperty(ref this.devicePinCount, value);
            }
        }

        public uint DevicePinsMax
        {
            get { return this.Snapshot == null ? 0 : this.devicePinsMax; }
            private set
            {
                this.SetProperty(ref this.devicePinsMax, value);
            }
        }

        public uint AccountPinsMax
        {
            get { return this.Snapshot == null ? 0 : this.accountPinsMax; }
            private set
            {
                this.SetProperty(ref this.accountPinsMax, value);
            }
        }

        public uint AccountPinCount
        {
            get { return this.Snapshot == null ? 0 : this.accountPinCount; }
            private set
            {
                this.SetProperty(ref this.accountPinCount, value);
            }
        }

        public IMvxCommand<bool> CommandSetEditMode { get; private set; }

        public IMvxCommand<IMediaPreset> CommandSelectPin { get; private set; }

        public IMvxCommand<PinSwapEntry> CommandIndexSelected { get; private set; }

        public IMvxCommand<PinSwapEntry> CommandIndexDeselected { get; private set; }

        public IMvxCommand CommandDeleteSelected { get; private set; }

        public IMvxCommand CommandSwapSelected { get; private set; }

        public IMvxCommand<PinShuffleTogglePayload> CommandToggleShuffle { get; private set; }

        public bool IsShuffleEnabled(IMediaPreset pin) => this.pinsController.CanShuffle(pin);


        /// <summary>
        /// Called after every selection change so NumberToDelete and the delete and swap commands
        /// refresh. The null-conditionals cover calls made before the commands are assigned in the
        /// constructor, as can happen if the state watcher calls back during construction.
        /// </summary>
        private void WhenPinsSelectedChanges()
        {
            this.RaisePropertyChanged("NumberToDelete");
            this.CommandDeleteSelected?.RaiseCanExecuteChanged();
            this.CommandSwapSelected?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Disposes any previous snapshot watcher first so only one snapshot source feeds
        /// SnapshotChanged. When unavailable, nothing is watched and the last built snapshot stays
        /// in place.
        /// </summary>
        private void SubscribeToManager(bool isEditMode, bool isAvailable)
        {
            this.watcher?.Dispose();
            this.watcher = null;

            if (isAvailable)
            {
                if (isEditMode)
                {
                    // Entering edit mode starts with an empty selection.
                    this.pinsSelected.Clear();
                    this.WhenPinsSelectedChanges();
                    // Edit mode watches the full snapshot; normal mode watches the sparse one.
                    this.watcher = this.pinsManager.Snapshot.CreateWatcher(this.SnapshotChanged);
                }
                else
                {
                    this.watcher = this.pinsManager.SnapshotSparse.CreateWatcher(this.SnapshotChanged);
                }
            }
        }

        private void SnapshotChanged(IWatchableSnapshot<IMediaPreset> snapshot)
        {
            // Selections hold indices into the old snapshot, so they are cleared before it is
            // replaced.
            this.pinsSelected.Clear();
            this.WhenPinsSelectedChanges();
            // The virtual snapshot is built on the pager, so it is disposed first and the pager
            // after it.
            this.virtualSnapshot?.Dispose();
            this.pager?.Dispose();
            this.pager = new SnapshotPager<IMediaPreset>(Model.WatchableThread, snapshot,
                kPageSize, kCacheSize,
                () =>
                {
                    // Per the assert message, this callback is reached for a null preset; it
                    // asserts and returns null. The other error callbacks here and below ignore
                    // their argument.
                    Do.Assert(false, "PinsViewModel: snapshot pager was given a null preset");
                    return null;
                },
                _ => { });

            this.virtualSnapshot = new VirtualSnapshot<IMediaPreset>(Model.WatchableThread, this.pager, Model.Log, ex => { });
            this.UpdateSnapshot(this.virtualSnapshot, null);
            // The count getters return zero while Snapshot is null, so bindings are told to reread
            // them now that one is set.
            this.RaisePropertyChanged("DevicePinCount");
            this.RaisePropertyChanged("AccountPinCount");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The disposed flag makes a second Dispose(true) skip the cleanup while still
                // calling the base.
                if (!this.disposed)
                {
                    this.disposed = true;
                    // Disposed in the same order as in SnapshotChanged: the virtual snapshot
                    // first, then the pager it reads from.
                    this.virtualSnapshot?.Dispose();
                    this.virtualSnapshot = null;

                    this.pager?.Dispose();
                    this.pager = null;

                    this.watcher?.Dispose();
                    this.pinsWatcher.Dispose();
                    this.accountPinsAvailableWatcher?.Dispose();
                    this.accountPinsAvailableWatcher = null;
                    this.pinsController?.Dispose();
                    this.roomWatcher.Dispose();
                }
            }

            base.Dispose(disposing);
        }
    }
}
