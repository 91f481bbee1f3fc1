/*
 * Shows a room's radio presets as a list that views can bind to, together with the source and
 * provider names. When the room changes, a radio watcher is created for the new room, and its
 * name, provider and enabled state are watched. When the source becomes enabled, the preset
 * snapshot is watched, and each change is read in full and merged into the observable list. Items
 * that did not change stay in place so scroll positions hold, and replaced or removed items are
 * disposed. Disposing tears down the watchers and the items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Kazoo.Core
{
    using System.Linq;
    using JetBrains.Annotations;

    using Kazoo.Core.ViewModels.Types;

    using MvvmCross.Core.ViewModels;
    using MvvmCross.Plugins.Messenger;
    using MvvmCross.Platform;
    using MvvmCross.Platform.Converters;
    using Kazoo.Core.Common.ViewModels.Actions;

    using CyreTro.Os.App;


    using StandardRoomWatcherRadio = CyreTro.Os.App.StandardRoomWatcherRadio;

    public class RadioViewModel : RoomViewModel<IMediaPreset>
    {
        /// <summary>
        /// Decides whether an incoming preset item differs from the one already shown at the same
        /// index.
        /// </summary>
        private readonly PinnableMediaPresetComparer comparer = new PinnableMediaPresetComparer();
        private readonly ObservableCollection<PinnableMediaPresetItem> observableItems = new ObservableCollection<PinnableMediaPresetItem>();

        private bool disposed;
        private string sourceName;
        private string providerName;
        private IDisposable nameWatcher;
        private IDisposable providerWatcher;
        private IDisposable enabledWatcher;
        private IDisposable snapshotWatcher;
        private StandardRoomWatcherRadio roomWatcher;

        public RadioViewModel(IModel aModel)
            : base(aModel)
        {
        }

        /// <summary>
        /// A new command is built on each read. A null preset is ignored; otherwise the preset is
        /// played.
        /// </summary>
        public ICommand CommandSet
            => new MvxCommand<MediaPresetItem>(
                p =>
                    {
                        if (p == null) return;
                        p.Play();
                    });

        public string SourceName
        {
            get => this.sourceName;
            private set => this.SetProperty(ref this.sourceName, value);
        }

        public string ProviderName
        {
            get => this.providerName;
            private set => this.SetProperty(ref this.providerName, value);
        }

        public IList<PinnableMediaPresetItem> Items => this.observableItems;

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Only an explicit, first dispose releases the watchers and items. The base class has
            // already run its own cleanup above.
            if (!disposing)
            {
                return;
            }

            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.enabledWatcher?.Dispose();
            this.enabledWatcher = null;
            this.nameWatcher?.Dispose();
            this.nameWatcher = null;
            this.providerWatcher?.Dispose();
            this.providerWatcher = null;
            this.roomWatcher?.Dispose();
            this.roomWatcher = null;
            // Items are disposed without clearing the collection, so no change notification is
            // raised while the view model is torn down.
            this.DisposeExistingItems(raiseCollectionChanged: false);
        }

        protected override void DisposeExistingReader()
        {
            // Extends the base cleanup to every radio-level watcher, so a room change leaves
            // nothing from the previous room still watching.
            base.DisposeExistingReader();
            this.nameWatcher?.Dispose();
            this.nameWatcher = null;
            this.providerWatcher?.Dispose();
            this.providerWatcher = null;
            this.snapshotWatcher?.Dispose();
            this.snapshotWatcher = null;
            this.enabledWatcher?.Dispose();
            this.enabledWatcher = null;
            this.roomWatcher?.Dispose();
            this.roomWatcher = null;
        }

        protected override void UpdateRoom(IModelRoom aModelRoom)
        {
            this.DisposeExistingReader();

            // With no room, all watchers stay released, and the current items and names are left
            // as they were.
            if (aModelRoom.Room == null)
                return;

            this.roomWatcher = new StandardRoomWatcherRadio(aModelRoom.Room, this.Model.Log, null);
            this.enabledWatcher = this.roomWatcher.Enabled.CreateWatcher(
                enabled =>
                    {
                        // Only the base reader is released here, not this class's watchers. The
                        // name, provider and enabled watchers therefore keep running while the
                        // snapshot watch is rebuilt.
                        base.DisposeExistingReader();

                        if (enabled)
                        {
                            this.snapshotWatcher =
                                this.roomWatcher.Snapshot.CreateWatcher(this.WhenSnapshotChanges);
                        
                            this.UpdateSnapshot(this.roomWatcher.Snapshot);
                        }
                    });

            this.nameWatcher =
                this.roomWatcher.Name.CreateWatcher(
                    nerName => this.SourceName = nerName);
            this.providerWatcher =
                this.roomWatcher.ProviderName.CreateWatcher(
                    newProviderName => this.ProviderName = newProviderName);
        }

        private void WhenSnapshotChanges(IWatchableSnapshot<IMediaPreset> newSnapshot)
        {
            // An empty snapshot clears and disposes all shown items without reading.
            if (newSnapshot.Total == 0)
            {
                this.DisposeExistingItems();
                return;
            }

            // The whole range from 0 to Total is read at once, so every change builds a full set
            // of new items before merging.
            newSnapshot.Read(
                0,
                newSnapshot.Total,
                f =>
                    {
                        PinnableMediaPresetItem[] newItems = f?.Data
                            .Select(x => new PinnableMediaPresetItem(x, this.Model.PinsManager,
                                                       (preset) => this.ShowViewModel<PinsSelectionViewModel, PinsSelectionViewModelParams>(
                                                           new PinsSelectionViewModelParams(preset) ))).ToArray();

                        // When the count changes, positions cannot be matched, so the list is
                        // rebuilt. Old items are cleared and disposed, then all new items are
                        // added in order.
                        if (newSnapshot.Total != this.observableItems.Count)
                        {
                            this.DisposeExistingItems();

                            foreach (var item in newItems)
                            {
                                this.observableItems.Add(item);
                            }
                        }
                        else
                        {
                            // we maintain the indices of list so as to avoid jumps in scrollview as the user navigates
                            // the list. We therefore selectively apply the updates to the model.
                            var existingItems = new List<PinnableMediaPresetItem>(this.observableItems);
                            var diffs = new HashSet<int>();

                            for (var i = 0; i < existingItems.Count; i++)
                            {
                                var existing = existingItems[i];
                                var update = newItems[i];

                                if (!this.comparer.Equals(existing, update))
                                {
                                    diffs.Add(i);
                                }
                                else
                                {
                                    // An unchanged update is never shown, so it is disposed here
                                    // and the existing item stays.
                                    update.Dispose();
                                }
                            }

                            // Example: five shown and five read, with only index 2 differing in
                            // Playing. Index 2 is replaced and its old item disposed; the other
                            // four new items were already disposed above.
                            foreach (var i in diffs)
                            {
                                var disposable = this.observableItems[i];
                                // The new item goes in before the old one is disposed, so the slot
                                // never holds a disposed item.
                                this.observableItems[i] = newItems[i];
                                disposable.Dispose();
                            }
                        }
                    });
        }

        private void DisposeExistingItems(bool raiseCollectionChanged = true)
        {
            // Copy the disposables over so they can be executed after
            // - that way the EventHandlers will fire and remove themselves from the original collection
            List<PinnableMediaPresetItem> toDispose = new List<PinnableMediaPresetItem>(this.observableItems);

            // With raiseCollectionChanged false, the collection keeps its entries and only the
            // disposals run. Clear is also skipped when there is nothing to remove.
            if (raiseCollectionChanged && toDispose.Any())
            {
                this.observableItems.Clear();
            }

            foreach (var disposable in toDispose)
            {
                disposable.Dispose();
            }
        }

        public override bool IsRoot => true;

        private class PinnableMediaPresetComparer : IEqualityComparer<PinnableMediaPresetItem>
        {
            public bool Equals(PinnableMediaPresetItem x, PinnableMediaPresetItem y)
            {
                // Only the index and the playback and selection flags are compared. A change in
                // anything else alone keeps the existing item.
                return x.Index == y.Index &&
                       x.Buffering == y.Buffering &&
                       x.Playing == y.Playing &&
                       x.Selected == y.Selected &&
                       x.LastSelected == y.LastSelected;
            }

            public int GetHashCode(PinnableMediaPresetItem obj) => obj.GetHashCode();
        }
    }

    /// <summary>
    /// Turns a preset into display text. It gives "..." when there is no preset, otherwise the
    /// first tag present among audio title, album title, artist and container title, or an empty
    /// string when none is present.
    /// </summary>
    public class MediaPresetTitleValueConverter : MvxValueConverter<IMediaPreset, string>
    {
        protected override string Convert(IMediaPreset value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            { 
                return "...";
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;
            var metaValue = value[tagManager.Audio.Title] ?? value[tagManager.Audio.AlbumTitle] ?? value[tagManager.Audio.Artist] ?? value[tagManager.Container.Title];
            return metaValue == null ? string.Empty : metaValue.Value;
        }
    }

    /// <summary>
    /// Picks a preset's artwork value, trying audio artwork first and then container artwork. It
    /// gives null when the preset or both tags are missing.
    /// </summary>
    public class MediaPresetArtworkValueConverter : MvxValueConverter<IMediaPreset, string>
    {
        protected override string Convert(IMediaPreset value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;
            var metaValue = value[tagManager.Audio.Artwork] ?? value[tagManager.Container.Artwork];
            return metaValue == null ? null : metaValue.Value;
        }
    }         
}
