/*
 * Presents an editable playlist as a list grouped by album and turns user commands into playlist
 * manager calls. UpdateSnapshot watches the browse reader, reads every datum into iSnapshotItems
 * and raises change notices. The Snapshot getter then numbers those datums from 1, groups them
 * with PlaylistGroupingByAlbum, maps each group into album, album-track or single-track rows and
 * fills the group lookup lists. Reorder, track delete, rename and playlist delete resolve row
 * track numbers against iPlaylist.Tracks, call the playlist manager, keep the returned playlist as
 * iPlaylist and publish success or error messages. IsBusy is raised when an edit starts and
 * cleared by a failure callback or by the next Snapshot rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ICommand = System.Windows.Input.ICommand;
using Kazoo.Core.Models;
using telreRen;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;
using StreamingService;

namespace Kazoo.Core.Playlists
{
    /// <summary>
    /// Holds two pieces of shared state: iPlaylist, the playlist version that every edit is applied
    /// to and that each successful callback replaces, and iSnapshotItems, the latest datums read
    /// from the reader, from which Snapshot is rebuilt.
    /// </summary>
    public class EditPlaylistViewModel : MediaEndpointBrowseViewModel, IPlaylistViewModel
    {
        /// <summary>
        /// iSnapshotItems starts empty, so Snapshot returns an empty list until the first read
        /// completes.
        /// </summary>
        public EditPlaylistViewModel(IModel aModel) : base (aModel)
        {
            iSnapshotItems = new List<IMediaDatum>();
        }

        // cleanup watchers and created resources
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if(disposing)
            {
                // The disposed flag lets repeated Dispose(true) calls release the watcher only
                // once; a Dispose(false) call leaves the watcher untouched.
                if(!disposed)
                {
                    disposed = true;
                    iSnapshotReaderWatcher?.Dispose();
                    iSnapshotReaderWatcher = null;
                }
            }
        }

        protected override void OnInitialised()
        {
            // iPlaylist must be set here before any command runs, since every edit command indexes
            // into iPlaylist.Tracks.
            base.OnInitialised();
            //Get a peldevioPlaylist from the Playlist MediaDatum
            //this will be the current playlist version
            iPlaylist = Model.PlaylistManager.GetPlaylist(iDatum);
        }

        public IMediaEndpointFavouritesManager MediaEndpointFavouritesManager => Model.FavouritesManager;

        /// <summary>
        /// Album name per group, with null for groups that hold a lone track; the whole list is
        /// null while the snapshot is empty, and it is filled only as a side effect of reading
        /// Snapshot.
        /// </summary>
        public List<string> GroupHeaders => iGroupHeaders;

        /// <summary>
        /// One entry per grouped row, giving the number of the group that row belongs to.
        /// </summary>
        public List<int> GroupByIndex => iGroupByIndex;

        /// <summary>
        /// One entry per group, giving the Index of that group's header row.
        /// </summary>
        public List<int> IndexByGroup => iIndexByGroup;

        /// <summary>
        /// Each read creates a new command. An album row plays the datums of all its tracks; any
        /// other row plays its own datum alone.
        /// </summary>
        public override ICommand CommandSet => new MvxCommand<PlaylistMediaDatumItem>(p =>
        {
            if (p is PlaylistDatumAlbum)
            {
                var album = p as PlaylistDatumAlbum;
                PlayNow(album.Tracks.Select(x => x.MediaDatum).ToList());
            }
            else
            {
                PlayNow(new List<IMediaDatum> { p.MediaDatumItem.MediaDatum });
            }
        });

        public bool IsBusy { get; private set; }

        /// <summary>
        /// Selected holds 1-based track numbers, matching the numbering Snapshot gives rows, so
        /// number n maps to iPlaylist.Tracks element n - 1; this relies on iPlaylist.Tracks being
        /// in snapshot order.
        /// </summary>
        public ICommand CommandReorder => new MvxCommand<ReorderMap>(aReorderPreset =>
        {
            // IsBusy is raised only when something is selected and is cleared when Snapshot is
            // next rebuilt or the move fails, so an empty selection never leaves the screen busy.
            if(aReorderPreset.Selected.Count > 0)
            {
                IsBusy = true;
                RaisePropertyChanged(() => IsBusy);
            }

            var tracks = new List<ITrack>();
            foreach(uint i in aReorderPreset.Selected)
            {
                tracks.Add(iPlaylist.Tracks.ElementAt((int)i - 1));
            }

            ITrack afterTrack = null;
            if(aReorderPreset.InsertAfter != null )
            {
                // For an album header, the track numbered one less than the header's Track is
                // used, e.g. Track 5 gives ElementAt(3), the track numbered 4; a header at
                // Position 0 gets null instead of this lookup. Any other row uses its own track,
                // at Track - 1.
                if(aReorderPreset.InsertAfter is IPlaylistAlbum)
                {
                    if(((IPlaylistItem)aReorderPreset.InsertAfter).Position == 0)
                    {
                        afterTrack = null;
                    }
                    else
                    {
                        afterTrack = iPlaylist.Tracks.ElementAt((int)((IPlaylistItem)aReorderPreset.InsertAfter).Track - 2);
                    }
                }
                else
                {
                    afterTrack = iPlaylist.Tracks.ElementAt((int)((IPlaylistItem)aReorderPreset.InsertAfter).Track - 1);
                }
            }

            // Success only swaps in the returned playlist. The usage event below is recorded as
            // soon as the move is requested, whatever its outcome.
            Model.PlaylistManager.MoveTracks(iPlaylist, tracks, afterTrack,
                new Action<IPlaylist>(p => {iPlaylist = p;}),
                e => 
                {
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.ReorderPlaylistTrackFailed));
                    IsBusy = false;
                    RaisePropertyChanged(() => IsBusy);
                });

            Model.Track("EditPlaylistAction", new Dictionary<string, string> { {"Action", "Reorder" } });
        });

        protected override void UpdateSnapshot(VirtualSnapshot<IMediaDatum> aSnapshot, IEnumerable<uint> aAlphaMap)
        {
            base.UpdateSnapshot(aSnapshot, aAlphaMap);

            // Only one watcher is held at a time; the previous one is released before the new
            // reader is watched.
            if (iSnapshotReaderWatcher != null)
            {
                iSnapshotReaderWatcher.Dispose();
                iSnapshotReaderWatcher = null;
            }

            // Until the new reader delivers data, Snapshot returns an empty list.
            iSnapshotItems.Clear();

            // The reader reports its first, empty snapshot while it is being made, before
            // iSnapshotReader is set.
            iSnapshotReaderWatcher = iSnapshotReader?.Snapshot.CreateWatcher(s =>
            {
                // A null or empty value clears the list instead of issuing a zero-length read.
                if (s.Value != null && s.Value.Total != 0)
                {
                    // Reads the whole range from 0 to Total in one request and replaces the item
                    // list with the result before notifying both snapshot properties.
                    s.Value.Read(0, s.Value.Total, datums => 
                    {
                        iSnapshotItems = datums.Data.ToList();
                        RaisePropertyChanged(() => Snapshot);
                        RaisePropertyChanged(() => PlaylistSnapshot);
                    });
                }
                else
                {
                    iSnapshotItems.Clear();
                    RaisePropertyChanged(() => Snapshot);
                    RaisePropertyChanged(() => PlaylistSnapshot);
                }
            }, "UpdateSnapshot");
        }

        /// <summary>
        /// Returns the same list as Snapshot, so reading it also regroups the items and clears
        /// IsBusy.
        /// </summary>
        public IList<IPlaylistItem> PlaylistSnapshot => Snapshot;

        /// <summary>
        /// Prefers AlbumTitle and falls back to Album; an item with neither gets an empty name.
        /// This value is the grouping key.
        /// </summary>
        private string GetAlbum(IMediaDatumItem aDatumItem)
        {
            IMediaValue album = aDatumItem.MediaDatum[iTagManager.Audio.AlbumTitle] ?? aDatumItem.MediaDatum[iTagManager.Audio.Album];
            return album != null ? album.Value : string.Empty;
        }

        /// <summary>
        /// Tries Artist, then AlbumArtistName, then Composer, and gives an empty string if none is
        /// present; used only to detect compilation albums.
        /// </summary>
        private string GetArtist(IMediaDatumItem aDatumItem)
        {
            IMediaValue artist = aDatumItem.MediaDatum[iTagManager.Audio.Artist] ?? aDatumItem.MediaDatum[iTagManager.Audio.AlbumArtistName] ?? aDatumItem.MediaDatum[iTagManager.Audio.Composer];
            return artist != null ? artist.Value : string.Empty;
        }

        /// <summary>
        /// Every get rebuilds the rows from iSnapshotItems, rewrites the three group lists and
        /// clears IsBusy, so the getter has side effects and redoes the whole grouping each time.
        /// </summary>
        public IList<IPlaylistItem> Snapshot
        {
            get
            {
                var tagmanager = Model.TagManager;

                // With no items the group lists go back to null and IsBusy is cleared, so a
                // playlist emptied by a delete still leaves the busy state.
                if (iSnapshotItems.Count == 0)
                {
                    iGroupHeaders = null;
                    iIndexByGroup = null;
                    iGroupByIndex = null;
                    IsBusy = false;
                    RaisePropertyChanged(() => IsBusy);
                    return new List<IPlaylistItem>();
                }

                // Rows are numbered from 1 in snapshot order, e.g. the third datum gets track 3,
                // and the edit commands subtract 1 to reach iPlaylist.Tracks.
                List<IMediaDatumItem> mediaItems = iSnapshotItems.Select((itm, idx) => new MediaDatumItem(itm, (uint)(idx + 1))).ToList<IMediaDatumItem>();

                PlaylistGroupingByAlbum<IMediaDatumItem> grouping = new PlaylistGroupingByAlbum<IMediaDatumItem>(mediaItems, GetAlbum, GetArtist);

                var mediaPlaylistItems = grouping.GroupedItems.Select<IGroupedPlaylistItem<IMediaDatumItem>, IPlaylistItem>(itm =>
                {
                    var groupIndex = grouping.GroupIndexOf(itm);
                    if(itm is IGroupedPlaylistParentItem<IMediaDatumItem>)
                    {
                        var typedItem = itm as IGroupedPlaylistParentItem<IMediaDatumItem>;
                        // A header without children is a group of one and becomes a single-track
                        // row; a header with children becomes an album row whose Tracks are its
                        // children's items.
                        if( typedItem.Children.Count() == 0)
                        {
                            PlaylistDatumSingleTrack track = new PlaylistDatumSingleTrack(this, typedItem.Item, groupIndex, (uint)typedItem.Index);
                            return track;
                        }
                        else
                        {
                            // IsCompilation marks an album whose tracks do not all share the
                            // header's artist.
                            PlaylistDatumAlbum album = new PlaylistDatumAlbum(this, typedItem.Item, GetAlbum(typedItem.Item), groupIndex, false, (uint)typedItem.Index)
                            {
                                IsCompilation = grouping.CompilationHeaderItems.Contains(typedItem),
                                Tracks = typedItem.Children.Select(c => c.Item).ToList()
                            };
                            return album;
                        }                       
                    }
                    else
                    {
                        var child = itm as IGroupedPlaylistChildItem<IMediaDatumItem>;
                        Do.Assert(child != null);
                        var parent = child.Parent;
                        // A child row takes IsCompilation from its parent header, so it matches
                        // its album row.
                        PlaylistDatumTrack track = new PlaylistDatumTrack(this, child.Item, groupIndex, (uint)child.Index);
                        track.IsCompilation = grouping.CompilationHeaderItems.Contains(parent);
                        return track;
                    }
                });

                iPlaylistItems = mediaPlaylistItems.ToList();

                iIndexByGroup = grouping.IndexByGroup.ToList();
                iGroupHeaders = grouping.AlbumNames.ToList();
                iGroupByIndex = grouping.GroupByIndex.ToList();

                // IsBusy is cleared here rather than in the success callbacks, because the edit is
                // only visible once the refreshed snapshot has been regrouped.
                IsBusy = false;
                RaisePropertyChanged(() => IsBusy);
                return iPlaylistItems;
            }
        }

        /// <summary>
        /// On success IsBusy stays set and the view navigates to BlankViewModel under the parent
        /// id; only the failure callback clears it.
        /// </summary>
        public ICommand CommandPlaylistDelete => new MvxCommand(() =>
        {
            IsBusy = true;
            RaisePropertyChanged(() => IsBusy);

            Model.PlaylistManager.DeletePlaylist(iPlaylist,
                new Action(() => 
                {
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.DeletePlaylistSuccess));
                    ShowViewModel<BlankViewModel, NavigationParameters>(new NavigationParameters(), Parameters.ParentId);
                }),
                new Action<System.Exception>(e =>
                {
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.DeletePlaylistFailed));
                    IsBusy = false;
                    RaisePropertyChanged(() => IsBusy);
                }));

            Model.Track("EditPlaylistAction", new Dictionary<string, string> { {"Action", "PlaylistDelete" } });
        });

        public ICommand CommandPlaylistRename => new MvxCommand<string>(name =>
        {
            // A copy of the playlist's current datum is built so the current one is left
            // unchanged if the update fails.
            var newDatum = new MediaDatum(iPlaylist.MediaDatum.Id, iPlaylist.MediaDatum.Type.ToArray());

            foreach(var kvp in iPlaylist.MediaDatum)
            {
                IMediaValue newValue = kvp.Value;

                // The new name replaces the value of each of the three title keys present in the
                // datum; every other key keeps its existing value object.
                if( kvp.Key == Model.TagManager.Container.Title || kvp.Key == Model.TagManager.Playlist.PlaylistTitle || kvp.Key == Model.TagManager.Playlist.Title)
                {
                    newValue = new MediaValue(name, false);
                }

                newDatum.Add(kvp.Key, newValue);
            }

            // The update is sent as a new Playlist built from iPlaylist with the copied datum
            // swapped in.
            Model.PlaylistManager.UpdatePlaylist(new Playlist(iPlaylist) { MediaDatum = newDatum}, 
                new Action<IPlaylist>(p => 
                { 
                    // Only a successful update replaces iPlaylist and the header's datum; on
                    // failure the previous version stays in use.
                    iPlaylist = p;
                    SetMetadata(p.MediaDatum);
                    RaisePropertyChanged(() => Metadata);
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.RenamePlaylistSuccess, name));
                }),
                new Action<System.Exception>(e =>
                {
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();
                    messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.RenamePlaylistFailed));
                }));

            Model.Track("EditPlaylistAction", new Dictionary<string, string> { {"Action", "PlaylistRename" } });
        });

        /// <summary>
        /// Success keeps IsBusy raised; it is cleared by the next Snapshot rebuild or by the
        /// failure callback.
        /// </summary>
        public ICommand CommandTrackDelete => new MvxCommand<IList<IPlaylistItem>>(l =>
        {
            IsBusy = true;
            RaisePropertyChanged(() => IsBusy);

            var tracks = new List<ITrack>();
            foreach(var track in l)
            {
                // Rows carry 1-based track numbers, so track n maps to element n - 1 of
                // iPlaylist.Tracks.
                tracks.Add(iPlaylist.Tracks.ElementAt((int)track.Track - 1));
            }

            Model.PlaylistManager.DeleteTracks(iPlaylist, tracks, 
                new Action<IPlaylist>(p => 
                { 
                    iPlaylist = p;
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();

                    // More than one track uses the plural message with the count, e.g. three rows
                    // gives the count 3; a single track uses the singular message.
                    if(tracks.Count() > 1)
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.DeleteDsTracksSuccess, tracks.Count()));
                    }
                    else
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Success, EMessageNotification.DeleteDsTrackSuccess));
                    }                   
                }),
                new Action<System.Exception>(e =>
                {
                    var messenger = MvvmCross.Platform.Mvx.Resolve<MvvmCross.Plugins.Messenger.IMvxMessenger>();

                    if(tracks.Count() > 1)
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.DeleteDsTracksFailed, tracks.Count()));
                    }
                    else
                    {
                        messenger.Publish(new MessageNotification(this, EMessageNotificationType.Error, EMessageNotification.DeleteDsTrackFailed));
                    }
                    IsBusy = false;
                    RaisePropertyChanged(() => IsBusy);
                }));

                // Recorded as soon as the delete is requested, before its outcome is known.
                Model.Track("EditPlaylistAction", new Dictionary<string, string> { {"Action", "Delete" } });
        });

        /// <summary>
        /// Latest datums read from the snapshot reader, in playlist order, and the source for every
        /// Snapshot rebuild.
        /// </summary>
        private List<IMediaDatum> iSnapshotItems;
        private List<string> iGroupHeaders;
        private List<IPlaylistItem> iPlaylistItems;
        private List<int> iIndexByGroup;
        private List<int> iGroupByIndex;
        
        /// <summary>
        /// Current playlist version. Each successful move, delete or rename replaces it with the
        /// version returned by the manager, so later edits index into the latest track list.
        /// </summary>
        private IPlaylist iPlaylist;
        private IDisposable iSnapshotReaderWatcher;
        private bool disposed;
    }

    /// <summary>
    /// Splits a flat item sequence into album groups and precomputes lookups for them: the header
    /// list, compilation headers, the header Index per group, the album name per group and the
    /// group number per grouped item.
    /// </summary>
    class PlaylistGroupingByAlbum<T>
    {
        private readonly IEnumerable<IGroupedPlaylistItem<T>> iGroupedItems;
        private readonly IList<IGroupedPlaylistParentItem<T>> iGroupedHeaderItems;
        private readonly IEnumerable<IGroupedPlaylistParentItem<T>> iCompilationHeaderItems;
        private readonly IEnumerable<int> iIndexByGroup;
        private readonly IEnumerable<string> iAlbumNames;
        private readonly IEnumerable<int> iGroupByIndex;

        public PlaylistGroupingByAlbum(IEnumerable<T> aSnapshot, Func<T, string> aGetAlbum, Func<T, string> aGetArtist)
        {
            // GroupBy yields one flat sequence of parent headers and child items. Headers are
            // collected in order, and a header's position in that list is its group number.
            iGroupedItems = new PlaylistGrouping<T>(aSnapshot).GroupBy(aGetAlbum);
            iGroupedHeaderItems = iGroupedItems.OfType<IGroupedPlaylistParentItem<T>>().ToList();
            // A header counts as a compilation when any child's artist differs from the header
            // item's artist, e.g. header artist A with children A and B qualifies, while children
            // that are all A do not.
            iCompilationHeaderItems = iGroupedHeaderItems
                .Select(h => new { Item = h, Artist = aGetArtist(h.Item)})
                .Where(h => h.Item.Children.Any(c => aGetArtist(c.Item) != h.Artist))
                .Select(h => h.Item).ToList();
            iIndexByGroup = iGroupedHeaderItems.Select(h => h.Index).ToList();
            // Groups with no children get null as their name, which lets callers tell lone tracks
            // from albums.
            iAlbumNames = iGroupedHeaderItems.Select(h => h.Children.Count() > 0 ? aGetAlbum(h.Item) : null).ToList();
            iGroupByIndex = iGroupedItems.Select(p => GroupIndexOf(p)).ToList();
        }

        public IEnumerable<IGroupedPlaylistItem<T>> GroupedItems => iGroupedItems;

        /// <summary>
        /// Finds the group number by searching the header list, using the Parent for a child item;
        /// a header missing from the list gives -1, as IList.IndexOf does.
        /// </summary>
        public int GroupIndexOf(IGroupedPlaylistItem<T> aItem)
        {
            if(aItem is IGroupedPlaylistParentItem<T> )
            {
                return iGroupedHeaderItems.IndexOf(aItem as IGroupedPlaylistParentItem<T>);
            }
            else
            {
                return iGroupedHeaderItems.IndexOf((aItem as IGroupedPlaylistChildItem<T>).Parent);
            }
        }

        public IEnumerable<IGroupedPlaylistItem<T>> CompilationHeaderItems => iCompilationHeaderItems;

        public IEnumerable<int> IndexByGroup => iIndexByGroup;

        public IEnumerable<string> AlbumNames => iAlbumNames;

        public IEnumerable<int> GroupByIndex => iGroupByIndex;
    }
}
