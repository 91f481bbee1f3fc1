/*
 * Backs a playlist screen for the currently selected room. It follows the model's room, builds a
 * music watcher for that room and, while the watcher reports enabled, watches shuffle, repeat, the
 * current track index and the playlist snapshot. Snapshot changes are signalled to a moderator and
 * then scheduled on the model's watchable thread, where the presets are copied into iSnapshot and
 * the bindable Snapshot list is rebuilt as album headers, single tracks and album tracks. Edit
 * commands first resolve 1-based track numbers to presets from a second snapshot before calling
 * the playlist writer, and they set IsBusy until the next refresh or a failure clears it. Watchers
 * are torn down on each room change and on Dispose.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using ICommand = System.Windows.Input.ICommand;

using telreRen;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

using CyreTro.Os.App;

using StreamingService;

#endregion Using Directives

namespace Kazoo.Core.Playlists
{
    public class PlaylistViewModel : Kazoo.Core.ViewModels.Types.NavigableViewModel<Kazoo.Core.Models.MediaEndpointNavigationParameters>,
        IPlaylistViewModel, IDisposable, Kazoo.Core.ViewModels.Types.IModalViewModel
    {
        /// <summary>
        /// Interval in milliseconds handed to the snapshot moderator in
        /// InitModeratedSnapshotUpdates.
        /// </summary>
        private const Int32 kPlaylistUpdateIntervalMs = 1000;

        /// <summary>
        /// Per-room music watcher, replaced in UpdateRoom and null while no room is selected or
        /// after teardown.
        /// </summary>
        private StandardRoomWatcherMusic iRoomWatcherMusic = null;
        /// <summary>
        /// Last value reported by the music watcher's Enabled state. The shuffle, repeat, delete
        /// and delete-all commands do nothing while it is false.
        /// </summary>
        private Boolean iRoomWatcherMusicEnabled;
        private IDisposable iEnabledWatcher = null;
        private IDisposable iInfoCurrentIndexWatcher = null;
        /// <summary>
        /// Row in iPlaylistItems of the current track, or -1 when the device reports no current
        /// track; see RefreshSelectedIndex.
        /// </summary>
        private Int32 iSelectedIndex = 0;
        private IDisposable iShuffleWatcher = null;
        private Boolean iShuffle = false;
        private IDisposable iRepeatWatcher = null;
        private Boolean iRepeat = false;
        private IModel iModel;
        private IDisposable iSnapshotWatcher = null;
        private IDisposable iEditSnapshotWatcher = null;
        private Boolean iIsEmpty;
        private Boolean iLoading;
        /// <summary>
        /// Presets copied from the latest moderated snapshot read; Snapshot builds the display rows
        /// from this list.
        /// </summary>
        private IList<IMediaPreset> iSnapshot;
        private IList<IPlaylistItem> iPlaylistItems;
        /// <summary>
        /// The IMediaPresetItem rows of the last built list, kept so they can be disposed before a
        /// rebuild or on teardown.
        /// </summary>
        private IList<IMediaPresetItem> iMediaPresetItems;
        private IDisposable iRoomWatcher;
        private IStandardPlaylistWriter iPlaylistWriter;
        private String iName;
        /// <summary>
        /// Zero-based current track index from InfoCurrentIndex, where -1 means no current track.
        /// Rows carry 1-based Track numbers, so RefreshSelectedIndex compares them against this
        /// value plus one.
        /// </summary>
        private Int32 iCurrentInfoIndex;
        private IModerator iSnapshotModerator;
        /// <summary>
        /// Snapshot read by the moderated refresh; it is null until the first one arrives.
        /// </summary>
        private IWatchableSnapshot<IMediaPreset> iWatchableSnapshot;
        /// <summary>
        /// Set once by Dispose; the scheduled refresh checks it so that nothing updates afterwards.
        /// </summary>
        private Boolean disposed;
        /// <summary>
        /// Group data copied from the album grouping on each Snapshot build. All three lists are
        /// null while the playlist is empty.
        /// </summary>
        private List<String> iGroupHeaders;
        private List<Int32> iIndexByGroup;
        private List<Int32> iGroupByIndex;

        private readonly ITagManager iTagManager;
        /// <summary>
        /// Latest snapshot, stored as soon as it arrives without going through the moderator.
        /// Reorder and Delete fetch the presets to edit from it.
        /// </summary>
        private IWatchableSnapshot<IMediaPreset> iEditWatchableSnapshot;

        /// <summary>
        /// The room watcher routes room changes to UpdateRoom. IsEmpty starts true, so CanEdit
        /// stays false until a non-empty snapshot is read.
        /// </summary>
        public PlaylistViewModel(IModel aModel)
        {
            this.iModel = aModel;
            this.iTagManager = iModel.TagManager;
            this.iSnapshot = new List<IMediaPreset>();
            this.iMediaPresetItems = new List<IMediaPresetItem>();
            this.iRoomWatcher = aModel.Room.CreateWatcher<IModelRoom>(UpdateRoom);
            this.iIsEmpty = true;

            this.InitModeratedSnapshotUpdates();
        }

        private void InitModeratedSnapshotUpdates()
        {
            // CreateSnapshot signals this moderator. Its callback schedules the refresh below onto
            // the model's watchable thread, so the refresh runs there.
            this.iSnapshotModerator = new ModeratorMaxRate(kPlaylistUpdateIntervalMs, () =>
            {
                this.iModel.WatchableThread.Schedule(() =>
                {
                    //  Don't update this view model once it has been disposed.
                    if (disposed)
                        return;

                    this.iModel.Log.Write("DS Playlist snapshot changed");

                    // iWatchableSnapshot can only be null before the initial snapshot (IsEmpty) has been set.
                    this.IsEmpty = this.iWatchableSnapshot == null || this.iWatchableSnapshot.Total == 0;
                    this.RaisePropertyChanged(() => IsEmpty);

                    if (!IsEmpty)
                    {
                        // Reads every preset from index 0 up to Total in one request. The callback
                        // replaces iSnapshot wholesale, so removed presets disappear as well.
                        this.iWatchableSnapshot.Read(0, this.iWatchableSnapshot.Total, snapshotData =>
                        {
                            this.iSnapshot.Clear();

                            foreach (IMediaPreset preset in snapshotData.Data)
                                this.iSnapshot.Add(preset);

                            // Loading was set true by the Enabled watcher and stays true until
                            // this read completes.
                            this.HideLoading();

                            // Playlist items should always be updated, because the playlist
                            // could have been jumped, causing any index changes behind the
                            // scenes, even if there are no additions/removals to the playlist.
                            this.RaisePropertyChanged(() => Snapshot);
                            this.RaisePropertyChanged(() => PlaylistSnapshot);

                            // Clears the busy flag set by reorder, delete or delete-all, because
                            // their effect arrives through this refresh.
                            this.IsBusy = false;
                            this.RaisePropertyChanged(() => IsBusy);

                            // Runs after the rebuild so that the selection points into the new row
                            // list.
                            this.RefreshSelectedIndex();
                        });
                    }
                    else
                    {
                        // Empty playlist: Snapshot is still raised so that bound views receive an
                        // empty list and the group data is reset to null.
                        this.iSnapshot.Clear();
                        this.HideLoading();

                        // Update playlist items
                        //
                        // Playlist items should always be updated, because the playlist
                        // could have been jumped, causing any index changes behind the
                        // scenes, even if there are no additions/removals to the playlist.
                        this.RaisePropertyChanged(() => Snapshot);
                        this.RaisePropertyChanged(() => PlaylistSnapshot);

                        this.IsBusy = false;
                        this.RaisePropertyChanged(() => IsBusy);
                    }
                });
            });
        }

        public IMediaEndpointFavouritesManager MediaEndpointFavouritesManager
        {
            get { return this.iModel.FavouritesManager; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path releases anything, and the disposed flag makes repeated calls do
        /// nothing. The flag is set before teardown so that a refresh already scheduled on the
        /// watchable thread returns early.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    // The moderator is disposed before the watchers that feed it.
                    if (this.iSnapshotModerator != null)
                        this.iSnapshotModerator.Dispose();

                    this.DisposeExistingWatchers();
                    this.DisposeExistingReader();
                    this.DisposeMediaPresetItems();

                    if (this.iRoomWatcherMusic != null)
                    {
                        this.iRoomWatcherMusic.Dispose();
                        this.iRoomWatcherMusic = null;
                        this.iRoomWatcherMusicEnabled = false;
                    }

                    this.iRoomWatcher.Dispose();
                }
            }
        }

        public Boolean IsEmpty
        {
            get { return this.iIsEmpty; }
            // The setter also notifies CanEdit, which is derived from IsEmpty; callers still raise
            // IsEmpty themselves.
            private set
            {
                this.iIsEmpty = value;
                this.RaisePropertyChanged(() => CanEdit);
            }
        }

        public Boolean Loading
        {
            get { return this.iLoading; }
        }

        public String Room { get; private set;}

        public String PlaylistName
        {
            get { return this.iName; }
            // Notifies CanSave, which depends on the name. PlaylistName itself is not raised here,
            // so code that changes it raises it separately, as CommandToggleSaveDialog does.
            set
            {
                this.iName = value;
                this.RaisePropertyChanged(() => CanSave);
            }
        }

        public Boolean CanSave
        {
            get { return !String.IsNullOrEmpty(this.PlaylistName); }
        }

        public Boolean CanEdit
        {
            get { return !this.IsEmpty; }
        }

        internal IList<IMediaPreset> MediaPresetList
        {
            set { this.iSnapshot = value; }
        }

        /// <summary>
        /// Alias of Snapshot; reading it rebuilds the rows just as reading Snapshot does.
        /// </summary>
        public IList<IPlaylistItem> PlaylistSnapshot
        {
            get { return this.Snapshot; }
        }

        /// <summary>
        /// The album tag falls back from AlbumTitle to Album. With neither present, the grouping
        /// receives an empty string.
        /// </summary>
        private String GetAlbum(IMediaPreset aPreset)
        {
            var album = aPreset[this.iTagManager.Audio.AlbumTitle] ?? aPreset[this.iTagManager.Audio.Album];
            return album != null
                ? album.Value
                : String.Empty;
        }

        /// <summary>
        /// The artist falls back from Artist to AlbumArtistName to Composer, and to an empty string
        /// when none is present.
        /// </summary>
        private String GetArtist(IMediaPreset aPreset)
        {
            var artist = aPreset[this.iTagManager.Audio.Artist] ?? aPreset[this.iTagManager.Audio.AlbumArtistName] ?? aPreset[this.iTagManager.Audio.Composer];
            return artist != null
                ? artist.Value
                : String.Empty;
        }

        public IList<IPlaylistItem> Snapshot
        {
            // Each read rebuilds the whole row list and first disposes the rows from the previous
            // read. Raising Snapshot or PlaylistSnapshot therefore rebuilds for every binding that
            // reads them.
            get
            {
                this.DisposeMediaPresetItems();

                if (this.iSnapshot.Count == 0)
                {
                    this.iGroupHeaders = null;
                    this.iIndexByGroup = null;
                    this.iGroupByIndex = null;

                    return new List<IPlaylistItem>();
                }

                // Groups iSnapshot by album and artist. The rows, compilation flags and index maps
                // below all come from this one grouping.
                var grouping = new PlaylistGroupingByAlbum<IMediaPreset>(this.iSnapshot, this.GetAlbum, this.GetArtist);

                var enumeratedPlaylistItems = grouping.GroupedItems.Select<IGroupedPlaylistItem<IMediaPreset>, IPlaylistItem>(itm =>
                {
                    var parent = itm as IGroupedPlaylistParentItem<IMediaPreset>;
                    var albumIndex = grouping.GroupIndexOf(itm);

                    // A parent without children becomes a single-track row. A parent with children
                    // becomes an album header that carries its child presets in Tracks. Position
                    // is the grouped item's Index.
                    if (parent != null)
                    {
                        if (parent.Children.Count() == 0)
                        {
                            return new PlaylistPresetSingleTrack(this, parent.Item, albumIndex)
                            {
                                Position = (UInt32)parent.Index,
                            };
                        }
                        else
                        {
                            return new PlaylistPresetAlbum(this, parent.Item, this.iTagManager, GetAlbum(parent.Item), albumIndex, false)
                            {
                                Position = (UInt32)parent.Index,
                                IsCompilation = grouping.CompilationHeaderItems.Contains(parent),
                                Tracks = parent.Children.Select(c => c.Item).ToList(),
                            };
                        }
                    }

                    // Every non-parent item is expected to be a child. Its row keeps the parent's
                    // preset and takes the parent's compilation flag.
                    var child = itm as IGroupedPlaylistChildItem<IMediaPreset>;
                    Do.Assert(child != null);
                    parent = child.Parent;

                    return new PlaylistPresetTrack(this, child.Item, albumIndex, parent.Item)
                    {
                        Position = (UInt32)child.Index,
                        IsCompilation = grouping.CompilationHeaderItems.Contains(parent),
                    };
                });

                // ToList forces the lazy Select once, so the rows are created here and not again
                // on each later enumeration.
                this.iPlaylistItems = enumeratedPlaylistItems.ToList();

                // Only rows that are IMediaPresetItem are remembered for disposal.
                this.iMediaPresetItems = this.iPlaylistItems.OfType<IMediaPresetItem>().ToList();

                this.iIndexByGroup = grouping.IndexByGroup.ToList();
                this.iGroupHeaders = grouping.AlbumNames.ToList();
                this.iGroupByIndex = grouping.GroupByIndex.ToList();

                // The selected row is recomputed because row positions can shift after any
                // snapshot change.
                this.RefreshSelectedIndex();
                return this.iPlaylistItems;
            }
        }

        public List<String> GroupHeaders
        {
            get { return this.iGroupHeaders; }
        }

        public List<Int32> GroupByIndex
        {
            get { return this.iGroupByIndex; }
        }

        public List<Int32> IndexByGroup
        {
            get { return this.iIndexByGroup; }
        }

        public Int32 SelectedIndex
        {
            get { return this.iSelectedIndex; }
            // The setter stores the value without raising a change; only RefreshSelectedIndex
            // notifies.
            set { this.iSelectedIndex = value; }
        }

        public Boolean Repeat
        {
            get { return this.iRepeat; }
        }

        public Boolean Shuffle
        {
            get { return this.iShuffle; }
        }
        
        public Boolean ShowSaveDialog { get; private set; }

        public Boolean IsBusy { get; private set; }

        public ICommand CommandSet
        {
            // A new command is built on each read; the parameter row plays itself.
            get { return new MvxCommand<PlaylistMediaPresetItem>(p => p.Play()); }
        }

        public ICommand CommandToggleSaveDialog
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Each toggle, opening or closing, clears the name. Through the setter, this
                    // makes CanSave false.
                    ShowSaveDialog = !ShowSaveDialog;
                    PlaylistName = String.Empty;
                    this.RaisePropertyChanged(() => PlaylistName);
                    this.RaisePropertyChanged(() => ShowSaveDialog);
                });
            }
        }

        public ICommand CommandSave
        {
            get
            {
                return new MvxCommand(() =>
                {
                    var messenger = Mvx.Resolve<IMvxMessenger>();
                    // The name is captured now because CommandToggleSaveDialog below clears
                    // PlaylistName before the create callback may run.
                    var name = this.iName;

                    // Passes a copy of the iSnapshot list, so later refreshes do not change the
                    // list being saved.
                    this.iModel.PlaylistManager.CreatePlaylist(this.iSnapshot.ToList(), this.PlaylistName, p =>
                    {
                        var trackCount = p.Tracks.Count();

                        Do.Assert(trackCount > 0);

                        // The message depends on the created playlist's track count. For example,
                        // 1 track publishes the single-track message with the name, and 4 tracks
                        // publish the plural message with the name and 4.
                        if (trackCount == 1)
                        {
                            messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.CreatePlaylistTrackSuccess, name));
                        }
                        else
                        {
                            messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.CreatePlaylistTracksSuccess, name, trackCount));
                        }
                    }, e =>
                    {
                        // On failure, the exception message is published instead.
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.CreatePlaylistFailed, e.Message));
                    });

                    // Closes the dialog straight after starting the create, without waiting for
                    // its outcome.
                    this.CommandToggleSaveDialog.Execute(null);
                    this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "Save" } });
                });
            }
        }

        public ICommand CommandReorder
        {
            get
            {
                return new MvxCommand<ReorderMap>((ReorderMap aReorderPreset) =>
                {
                    // An empty selection does nothing and leaves IsBusy unchanged.
                    if (aReorderPreset.Selected.Count > 0)
                    {
                        // IsBusy is set here and is cleared by the next moderated snapshot
                        // update, or when the reorder fails.
                        this.IsBusy = true;
                        this.RaisePropertyChanged(() => IsBusy);

                        this.Reorder(aReorderPreset);
                    }
                });
            }
        }

        /// <summary>
        /// Turns the selected 1-based track numbers and the drop target into presets from the edit
        /// snapshot. It then asks the playlist writer to move them after the target, passing null
        /// as the insert point when there is no target.
        /// </summary>
        private void Reorder(ReorderMap aReorderPreset)
        {
            var selectedList = aReorderPreset.Selected.ToList();
            // selectedList holds the tracks to move. selectingList also receives the insert-after
            // track, so that its preset is fetched in the same batch.
            var selectingList = aReorderPreset.Selected.ToList();
            IPlaylistItem insertAfterItem = null;

            if (aReorderPreset.InsertAfter != null)
            {
                insertAfterItem = (IPlaylistItem)aReorderPreset.InsertAfter;

                // Dropping onto an album header targets the row just above the header, using the
                // header's Position as an index into iPlaylistItems. For example, a header at
                // Position 5 targets iPlaylistItems[4], and a header at Position 0 leaves no
                // target.
                var header = aReorderPreset.InsertAfter as IPlaylistAlbum;
                if (header != null)
                {
                    if (insertAfterItem.Position == 0)
                    {
                        insertAfterItem = null;
                    }
                    else
                    {
                        insertAfterItem = this.iPlaylistItems[(int)insertAfterItem.Position - 1];
                        selectingList.Add(insertAfterItem.Track);
                    }
                }
                else
                {
                    selectingList.Add(insertAfterItem.Track);
                }
            }

            // The callback runs only after every distinct requested track has been read.
            this.GetEditableMediaPresets(this.iEditWatchableSnapshot, selectingList, editMediaPresets =>
            {
                var moveList = new List<IMediaPreset>();
                foreach (var preset in selectedList)
                {
                    var itm = editMediaPresets[preset];
                    moveList.Add(itm);
                }

                IMediaPreset insertAfter = null;
                if (insertAfterItem != null)
                    insertAfter = editMediaPresets[insertAfterItem.Track];

                // Reorder presets
                this.iPlaylistWriter.Reorder(insertAfter, moveList).ContinueWith(t =>
                {
                    // A failed or cancelled reorder clears IsBusy here; success is left to the
                    // next snapshot refresh.
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        this.IsBusy = false;
                        this.RaisePropertyChanged(() => IsBusy);
                    }
                });
            });


            // The action is recorded when the request starts, not when it completes.
            this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "Reorder" } });
        }

        public ICommand CommandShuffle
        {
            get
            {
                return new MvxCommand<bool>(v =>
                {
                    // Ignored unless the room's music source is enabled; the same guard applies to
                    // repeat, delete and delete-all.
                    if (this.iRoomWatcherMusicEnabled)
                    {
                        this.iRoomWatcherMusic.SetShuffle(v);
                        this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "Shuffle" } });
                    }
                });
            }
        }

        public ICommand CommandRepeat
        {
            get
            {
                return new MvxCommand<bool>(v =>
                {
                    if (this.iRoomWatcherMusicEnabled)
                    {
                        this.iRoomWatcherMusic.SetRepeat(v);
                        this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "Repeat" } });
                    }
                });
            }
        }

        public ICommand CommandDeleteAll
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.iRoomWatcherMusicEnabled)
                    {
                        this.IsBusy = true;
                        this.RaisePropertyChanged(() => IsBusy);
                      
                        // Uses the writer on the current music watcher directly rather than the
                        // stored iPlaylistWriter.
                        this.iRoomWatcherMusic.PlaylistWriter.DeleteAll().ContinueWith(t =>
                        {
                            var messenger = Mvx.Resolve<IMvxMessenger>();

                            // Only success is announced; a faulted DeleteAll publishes nothing
                            // and clears IsBusy, which success leaves to the next snapshot update.
                            if (!t.IsFaulted)
                                messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.DeleteAllDsTracksSuccess));
                            else
                            {
                                this.IsBusy = false;
                                this.RaisePropertyChanged(() => IsBusy);
                            }
                        });

                        // Log delete all action.
                        this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "DeleteAll" } });
                    }
                });
            }
        }

        public ICommand CommandDelete
        {
            get
            {
                return new MvxCommand<IList<IPlaylistItem>>(list =>
                {
                    if (this.iRoomWatcherMusicEnabled)
                    {
                        if(list.Count > 0)
                        {
                            this.IsBusy = true;
                            this.RaisePropertyChanged(() => IsBusy);

                            this.Delete(list);
                            this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "Delete" } });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Resolves each row's track number to its preset in the edit snapshot, then issues one
        /// writer Delete per row. Each Delete completes independently.
        /// </summary>
        private void Delete(IList<IPlaylistItem> aList)
        {
            var trackList = aList.Select(x => x.Track).ToList();

            this.GetEditableMediaPresets(this.iEditWatchableSnapshot, trackList, editMediaPresets =>
            {
                // Every row in the list must be a PlaylistMediaPresetItem, because the loop casts
                // each one.
                foreach (PlaylistMediaPresetItem itm in aList)
                {
                    this.iRoomWatcherMusic.PlaylistWriter.Delete(editMediaPresets[itm.Track]).ContinueWith(t =>
                    {
                        // Only the delete of the last item in the list publishes the notification,
                        // and deletes run independently, so it can appear before the earlier
                        // deletes finish. The failure of any other delete is not reported, but
                        // any failed delete clears IsBusy.
                        if (t.IsFaulted || t.IsCanceled)
                        {
                            this.IsBusy = false;
                            this.RaisePropertyChanged(() => IsBusy);
                        }

                        // The last row is found by reference. For example, deleting 3 rows
                        // publishes the plural message with 3 once that last row's delete returns
                        // without fault.
                        if (itm == aList.LastOrDefault())
                        {
                            var messenger = Mvx.Resolve<IMvxMessenger>();

                            if (!t.IsFaulted)
                            {
                                if (aList.Count() > 1)
                                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.DeleteDsTracksSuccess, aList.Count()));
                                else
                                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.DeleteDsTrackSuccess));
                            }
                        }
                    });
                }
            });
        }

        public ICommand CommandTrackInformation
        {
            get
            {
                return new MvxCommand<PlaylistMediaPresetItem>(p =>
                {
                    var datum = new MediaDatum(p.Metadata, String.Empty);
                    String mediaEndpointId = null;

                    // TuneIn metadata gets the endpoint id "tunein"; any other metadata navigates
                    // with a null endpoint id.
                    if (Mvx.Resolve<IModel>().TagManager.IsTuneIn(p.Metadata))
                    {
                        mediaEndpointId = "tunein";
                    }

                    // Show view model with parameters
                    ShowViewModel<TrackInformationViewModel, Kazoo.Core.Models.MediaEndpointNavigationParameters>(new Kazoo.Core.Models.MediaEndpointNavigationParameters
                    {
                        DatumJson = iModel.TagManager.SerializeDatum(datum),
                        MediaEndpointId = mediaEndpointId
                    });

                    // Log song information viewed.
                    this.iModel.Track("PlaylistAction", new Dictionary<string, string> { { "Action", "Information" } });
                });
            }
        }

        public override Boolean IsRoot
        {
            get { return false; }
        }

        /// <summary>
        /// Only records the action.
        /// </summary>
        public void StartEditMode()
        {
            this.iModel.Track("PlaylistAction", new Dictionary<String, String> { { "Action", "Edit" } });
        }

        public void StopEditMode()
        {
            // No-op.
        }

        #region ExistingWatcherMethods

        /// <summary>
        /// Releases the music watcher together with its enabled and current-index watchers.
        /// iRoomWatcherMusicEnabled is reset so that the edit commands stop acting.
        /// </summary>
        protected void DisposeExistingReader()
        {
            if (this.iEnabledWatcher != null)
            {
                this.iEnabledWatcher.Dispose();
                this.iEnabledWatcher = null;
            }

            if (this.iInfoCurrentIndexWatcher != null)
            {
                this.iInfoCurrentIndexWatcher.Dispose();
                this.iInfoCurrentIndexWatcher = null;
            }

            if (this.iRoomWatcherMusic != null)
            {
                this.iRoomWatcherMusic.Dispose();
                this.iRoomWatcherMusic = null;
                this.iRoomWatcherMusicEnabled = false;
            }
        }

        private void HideLoading()
        {
            this.iLoading = false;
            this.RaisePropertyChanged(() => Loading);
        }

        /// <summary>
        /// Everything tied to the previous room is released first, so watchers from an old room
        /// stop feeding this view model. A null room clears the name and the rows; otherwise a new
        /// music watcher is built, and the rest waits for its Enabled state.
        /// </summary>
        protected void UpdateRoom(IModelRoom aModelRoom)
        {
            this.DisposeExistingWatchers();
            this.DisposeExistingReader();
            this.DisposeMediaPresetItems();
            this.iRoomWatcherMusicEnabled = false;

            if (aModelRoom.Room != null)
            {
                this.Room = aModelRoom.Room.Name;
                this.RaisePropertyChanged(() => Room);

                this.iRoomWatcherMusic = new StandardRoomWatcherMusic(aModelRoom.Room, iModel.Log);
                this.iEnabledWatcher = this.iRoomWatcherMusic.Enabled.CreateWatcher<Boolean>(enabled =>
                {
                    // Each Enabled report, true or false, starts loading. An enabled source ends
                    // loading at the moderated refresh; a disabled source ends it at once below.
                    this.iLoading = true;
                    this.RaisePropertyChanged(() => Loading);

                    this.iRoomWatcherMusicEnabled = enabled;
                    if (enabled)
                    {
                        if (this.iRoomWatcherMusic != null)
                        {
                            this.iShuffleWatcher = this.iRoomWatcherMusic.Shuffle.CreateWatcher<Boolean>(shuffle =>
                            {
                                this.iShuffle = shuffle;
                                this.RaisePropertyChanged(() => Shuffle);
                            });

                            this.iRepeatWatcher = this.iRoomWatcherMusic.Repeat.CreateWatcher<Boolean>(repeat =>
                            {
                                this.iRepeat = repeat;
                                this.RaisePropertyChanged(() => Repeat);
                            });

                            // Both watchers observe the same snapshot. One signals the moderated
                            // refresh; the other only stores the latest snapshot for editing.
                            this.iSnapshotWatcher = this.iRoomWatcherMusic.Snapshot.CreateWatcher<IWatchableSnapshot<IMediaPreset>>(CreateSnapshot);
                            this.iEditSnapshotWatcher = this.iRoomWatcherMusic.Snapshot.CreateWatcher<IWatchableSnapshot<IMediaPreset>>(CreateEditSnapshot);

                            this.iPlaylistWriter = iRoomWatcherMusic.PlaylistWriter;

                            // When InfoCurrentIndex is null, no current-index watcher is made and
                            // iCurrentInfoIndex keeps its last value.
                            if (this.iRoomWatcherMusic.InfoCurrentIndex != null)
                            {
                                this.iInfoCurrentIndexWatcher = this.iRoomWatcherMusic.InfoCurrentIndex.CreateWatcher<Int32>(index =>
                                {
                                    this.iCurrentInfoIndex = index;
                                    this.RefreshSelectedIndex();
                                });
                            }
                        }
                    }
                    else
                    {
                        // Disabled source: shuffle and repeat reset to false, snapshot watching
                        // stops and the preset rows are disposed.
                        this.DisposeExistingWatchers();
                        this.DisposeMediaPresetItems();
                        this.HideLoading();
                    }
                });
            }
            else
            {
                this.Room = null;
                this.RaisePropertyChanged(() => Room);

                // No room: the list empties, and raising Snapshot rebuilds it as an empty list and
                // sets the group data to null.
                this.iSnapshot.Clear();
                this.RaisePropertyChanged(() => Snapshot);
                this.RaisePropertyChanged(() => PlaylistSnapshot);
            }
        }

        /// <summary>
        /// Stores the snapshot and signals the moderator; the actual read happens in the moderated
        /// refresh.
        /// </summary>
        private void CreateSnapshot(IWatchableSnapshot<IMediaPreset> aSnapshot)
        {
            this.iWatchableSnapshot = aSnapshot;
            this.iSnapshotModerator.Signal();
        }

        /// <summary>
        /// Maps the zero-based current index to a row. Rows carry 1-based Track numbers, so index 2
        /// matches the first row whose Track is 3. An index of -1 always sets and notifies -1.
        /// Otherwise SelectedIndex changes and notifies only when a matching row is found at a
        /// different position, and it stays as it was when no row matches.
        /// </summary>
        private void RefreshSelectedIndex()
        {
            if (iCurrentInfoIndex == -1)
            {
                iSelectedIndex = -1;
                this.RaisePropertyChanged(() => SelectedIndex);
            }
            else
            {
                if (iPlaylistItems != null)
                {
                    for (var i = 0; i < iPlaylistItems.Count; i++)
                    {
                        if (iPlaylistItems[i].Track == (uint)iCurrentInfoIndex + 1)
                        {
                            if (iSelectedIndex != i)
                            {
                                iSelectedIndex = i;
                                this.RaisePropertyChanged(() => SelectedIndex);
                            }

                            break;
                        }
                    }
                }
            }
        }

        private void CreateEditSnapshot(IWatchableSnapshot<IMediaPreset> aSnapshot)
        {
            this.iEditWatchableSnapshot = aSnapshot;
        }

        /// <summary>
        /// Reads each distinct 1-based track number at snapshot index track - 1, one preset per
        /// read, and keys the result by track number. The callback runs once the dictionary holds
        /// every distinct track, in whatever order the reads finish. For example, [3, 5, 3] reads
        /// indexes 2 and 4 and completes after both. An empty list issues no reads, so the callback
        /// never runs.
        /// </summary>
        private void GetEditableMediaPresets(IWatchableSnapshot<IMediaPreset> aEditWatchableSnapshot, IList<uint> aTrackIndex, Action<IDictionary<uint, IMediaPreset>> aCompleteAction)
        {
            var editData = new Dictionary<uint, IMediaPreset>();

            // Duplicates are removed so that the completion check, which compares against this
            // distinct count, can be reached.
            var distinctTrackIndex = aTrackIndex.Distinct().ToList();

            foreach (var track in distinctTrackIndex)
            {
                aEditWatchableSnapshot.Read(track - 1, 1, data =>
                {
                    editData[track] = data.Data.ElementAt(0);

                    if (editData.Count == distinctTrackIndex.Count)
                        aCompleteAction(editData);
                });
            }
        }

        // Cleanup methods

        private void DisposeMediaPresetItems()
        {
            // Disposes the rows from the last Snapshot build, then empties the list so that the
            // same rows are not disposed twice.
            if (this.iMediaPresetItems != null)
            {
                foreach (var itm in this.iMediaPresetItems)
                {
                    itm.Dispose();
                }
                this.iMediaPresetItems.Clear();
            }
        }

        /// <summary>
        /// Resets shuffle and repeat to false and notifies, then releases the shuffle, repeat,
        /// current-index and both snapshot watchers. The music watcher itself is kept.
        /// </summary>
        private void DisposeExistingWatchers()
        {
            this.iShuffle = false;
            this.RaisePropertyChanged(() => Shuffle);

            if (this.iShuffleWatcher != null)
            {
                this.iShuffleWatcher.Dispose();
                this.iShuffleWatcher = null;
            }

            if (this.iInfoCurrentIndexWatcher != null)
            {
                this.iInfoCurrentIndexWatcher.Dispose();
                this.iInfoCurrentIndexWatcher = null;
            }

            this.iRepeat = false;
            this.RaisePropertyChanged(() => Repeat);

            if (this.iRepeatWatcher != null)
            {
                this.iRepeatWatcher.Dispose();
                this.iRepeatWatcher = null;
            }

            if (this.iSnapshotWatcher != null)
            {
                this.iSnapshotWatcher.Dispose();
                this.iSnapshotWatcher = null;
            }

            if (this.iEditSnapshotWatcher != null)
            {
                this.iEditSnapshotWatcher.Dispose();
                this.iEditSnapshotWatcher = null;
            }
        }

        #endregion
    }
}
