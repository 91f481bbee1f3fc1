/*
 * Lists a room's source presets (inputs) as playable, pinnable items. UpdateRoom wraps the room in
 * an external-source watcher and watches its Enabled flag. When it is enabled, a presets adapter
 * is created over the unconfigured sources, and its snapshot goes to UpdateSnapshot, which wraps
 * each preset in a PinnableMediaPresetItem. Disabling or changing the room drops the adapter, and
 * each new snapshot disposes the items made for the previous one.
 */
using Kazoo.Core.Adapters;

using MvvmCross.Core.ViewModels;

using CyreTro.Os.App;

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;

using Kazoo.Core.Common.ViewModels.Actions;

namespace Kazoo.Core
{
    public class InputsViewModel : RoomViewModel<IMediaPreset>
    {
        /// <summary>
        /// Records every item the adapter factory creates, so all of them can be disposed when the
        /// snapshot is replaced or on Dispose.
        /// </summary>
        private readonly List<MediaPresetItem> MediaPresetItems = new List<MediaPresetItem>();
        private StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv iRoomWatcherExternal;
        private IDisposable iEnabledWatcher;
        private TrulyObservableVirtualListAdapter<MediaPresetItem, IMediaPreset> iSnapshot;
        private SourcePresetsSnapshotAdapter presetsAdapter;

        /**
         * Constructor.
         */
        public InputsViewModel(IModel aModel)
            : base(aModel)
        {
        }

        /**
         * Dispose unmanaged resources.
         */
        private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            // The base cleanup runs first, then the adapter, snapshot and items are released once.
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    presetsAdapter?.Dispose();
                    presetsAdapter = null;
                    iSnapshot?.Dispose();
                    iSnapshot = null;
                    foreach (MediaPresetItem p in MediaPresetItems)
                    {
                        p.Dispose();
                    }
                    MediaPresetItems.Clear();
                }
            }
        }

        /**
         * Details of items.
         */
        public new IList<MediaPresetItem> Items => iSnapshot;

        /**
         * Commands on items.
         */
        public ICommand CommandSet { get { return new MvxCommand<MediaPresetItem>(p =>
        {
            // A null parameter is ignored.
            if (p != null)
                p.Play();
        }); } }

        /// <summary>
        /// Tears down in order: the base reader, the presets adapter, the Enabled watcher, then the
        /// room watcher.
        /// </summary>
        protected override void DisposeExistingReader()
        {
            base.DisposeExistingReader();
            presetsAdapter?.Dispose();
            presetsAdapter = null;
            if (iEnabledWatcher != null)
            {
                iEnabledWatcher.Dispose();
                iEnabledWatcher = null;
            }
            if (iRoomWatcherExternal != null)
            {
                iRoomWatcherExternal.Dispose();
                iRoomWatcherExternal = null;
            }
        }

        protected override void UpdateRoom(IModelRoom aModelRoom)
        {
            DisposeExistingReader();
            // A null room leaves everything torn down and no new snapshot.
            if (aModelRoom.Room != null)
            {
                iRoomWatcherExternal = new StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(aModelRoom.Room, Model.Log);
                iEnabledWatcher = iRoomWatcherExternal.Enabled.CreateWatcher(enabled =>
                {
                    // Calls the base version, not this override, so the room watcher and this
                    // Enabled watcher survive; only the preset source is swapped.
                    base.DisposeExistingReader();
                    presetsAdapter?.Dispose();
                    presetsAdapter = null;
                    if (enabled)
                    {
                        presetsAdapter = new SourcePresetsSnapshotAdapter(Model.WatchableThread, iRoomWatcherExternal.Unconfigured);
                        UpdateSnapshot(presetsAdapter.Snapshot);
                    }
                });
            }
        }

        protected override void UpdateSnapshot(VirtualSnapshot<IMediaPreset> aSnapshot, IEnumerable<uint> aAlphaMap)
        {
            if (iSnapshot != null)
            {
                iSnapshot.Dispose();
                iSnapshot = null;
            }
            foreach (MediaPresetItem p in MediaPresetItems)
            {
                p.Dispose();
            }
            MediaPresetItems.Clear();
            // The factory wraps a preset in a pinnable item whose pin action opens
            // PinsSelectionViewModel for that preset.
            iSnapshot = new TrulyObservableVirtualListAdapter<MediaPresetItem, IMediaPreset>(
                Model.WatchableThread, aSnapshot, (s, i, p) =>
            {
                MediaPresetItem item = new PinnableMediaPresetItem(p, Model.PinsManager, (IMediaPreset preset) => {
                    ShowViewModel<PinsSelectionViewModel, PinsSelectionViewModelParams>(new PinsSelectionViewModelParams(preset));
                });
                MediaPresetItems.Add(item);
                return item;
            });
            // Raised before the base class processes the snapshot.
            RaisePropertyChanged(() => Items);

            base.UpdateSnapshot(aSnapshot, aAlphaMap);
        }
    }
}
