/*
 * Serves a browsing session over a Tidal catalogue. List, Browse and Match run on the watchable
 * thread. Each cancels the request the session started before, then picks a branch by tag or by
 * the root, level1 and level2 keys stored in a container datum. Each branch gives CreateSnapshot,
 * or CreateSortedSnapshot, two things: a function that fetches an ISnapshot from TidalClient and a
 * factory that turns each item into a media datum. CreateSnapshot swaps the favourites
 * subscription so the listing is rebuilt when watched favourite collections change, and
 * DoCreateSnapshot wraps each result in a WatchableSnapshot. The snapshot callback stores that as
 * the current snapshot before calling the caller back, and errors go through OnError to the Error
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Holds one current snapshot and one in-flight cancellation source at a time. Every public
    /// entry point asserts the watchable thread, and the snapshot field and favourites watcher are
    /// replaced there too.
    /// </summary>
    internal class TidalMediaEndpointSession : IMediaEndpointSession, IDisposable
    {
        /// <summary>
        /// Keys written into container datums through CreateContainer and read back by Browse with
        /// Search. Root holds the browse root name, level1 the path or datum type below it, and
        /// level2 the tab type under a genre.
        /// </summary>
        internal const string kRoot = "root";
        internal const string kLevel1 = "level1";
        internal const string kLevel2 = "level2";
        /// <summary>
        /// Path values of browse roots that GetLocalisedRootName maps to localised titles. Any
        /// other path falls back to the root's own name.
        /// </summary>
        internal const string kNew = "new";
        internal const string kRecommended = "recommended";
        internal const string kTop = "top";
        internal const string kLocal = "local";
        internal const string kExclusive = "exclusive";
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly TidalClient iClient;
        private readonly TidalMediaDatumFactory iFactory;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ILocalisation iLocalisation;
        /// <summary>
        /// Session-wide token. List and Browse link each request's source to it, so cancelling it
        /// also stops their work.
        /// </summary>
        private readonly CancellationToken iCancellationToken;
        private readonly IFavouritesManager iFavouritesManager;
        private Action<Exception> iErrorAction;
        /// <summary>
        /// Set only by the callback from CreateSnapshotCallback, on the watchable thread. It is
        /// null until the first listing completes.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iTidalSnapshot;
        /// <summary>
        /// Source for the request in flight. Each List, Browse or Match cancels the previous one
        /// first, so the cancellation checks in DoCreateSnapshot and CreateSortedSnapshot drop late
        /// results from older requests.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Subscription that rebuilds the current listing on favourites changes. Each
        /// CreateSnapshot replaces it and Dispose drops it.
        /// </summary>
        private IDisposable iFavouritesWatcher;

        /// <summary>
        /// Only stores dependencies; no request starts until List, Browse or Match is called.
        /// </summary>
        public TidalMediaEndpointSession(ITagManager aTagManager, IWatchableThread aWatchableThread,
            TidalClient aClient, ILocalisation aLocalisation, CancellationToken aCancellationToken,
            IFavouritesManager aFavouritesManager, meldaTo.ILog aLog, TidalMediaDatumFactory aFactory)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iFactory = aFactory;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot {
            get {
                // Read under the dispose handler's lock and returns whatever the last snapshot
                // callback stored.
                using (iDisposeHandler.Lock()) {
                    return iTidalSnapshot;
                }
            }
        }

        /// <summary>
        /// Write-only. OnError calls it on the watchable thread with the base exception; if it is
        /// never set, errors are dropped.
        /// </summary>
        public Action<Exception> Error { set => iErrorAction = value; }

        /// <summary>
        /// Lists the top level for a browse tag. Featured and rising come from the service's browse
        /// roots, favourites is built locally, and genres and moods give one container per browse
        /// root.
        /// </summary>
        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();
            if (iCancellationTokenSource != null) {
                iCancellationTokenSource.Cancel();
            }
            // Linked to the session token, so either a newer call or cancelling the session
            // cancels this request.
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            var cancellationToken = iCancellationTokenSource.Token;
            var rootType = GetListRoot(aTag);

            // Featured and rising go through the same browse-root listing, differing only in the
            // root passed.
            if (rootType == ETidalBrowseRoot.featured) {
                ListTidalBrowseRoot(rootType, true, cancellationToken, aCallback);
            }
            else if (rootType == ETidalBrowseRoot.rising) {
                ListTidalBrowseRoot(rootType, false, cancellationToken, aCallback);
            }
            else if (rootType == ETidalBrowseRoot.favourites) {
                ListFavourites(cancellationToken, aCallback);
            }
            else if (rootType == ETidalBrowseRoot.genres) {
                ListGenres(cancellationToken, aCallback);
            }
            else if (rootType == ETidalBrowseRoot.moods) {
                ListPlaylists(cancellationToken, aCallback);
            }
            else {
                Do.Assert(false);
            }
        }

        /// <summary>
        /// Opens a datum. Containers built by this class carry root and level1 keys, plus level2
        /// under genres, and these select the next listing. Other datums are told apart by their
        /// type tags, checked as artist, then album, then playlist. A datum matching none of these
        /// starts no request, and the callback never fires, though the earlier request is still
        /// cancelled.
        /// </summary>
        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            iWatchableThread.Assert();
            if (iCancellationTokenSource != null) {
                iCancellationTokenSource.Cancel();
            }
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            var token = iCancellationTokenSource.Token;
            var datumType = iFactory.Support.GetDatumType(aDatum);

            if (datumType == EDatumType.Container) {
                // The root key holds an ETidalBrowseRoot name written by CreateListRootDatum, and
                // level1 holds either a path or a datum type name depending on the root.
                var root = iFactory.Support.Search(aDatum, kRoot);
                Do.Assert(root != null);

                ETidalBrowseRoot rootType;
                Do.Assert(Enum.TryParse(root, out rootType));

                var leafType = iFactory.Support.Search(aDatum, kLevel1);
                Do.Assert(leafType != null);

                // Only genre tabs carry level2, so null here means a genre itself was opened
                // rather than one of its tabs.
                var subLeafType = iFactory.Support.Search(aDatum, kLevel2);

                // For favourites, level1 holds an EDatumType name, as set by ListFavourites.
                if (rootType == ETidalBrowseRoot.favourites) {
                    EDatumType datumTypeEnum;
                    Do.Assert(Enum.TryParse(leafType, out datumTypeEnum));
                    BrowseFavouritesLevel1(aDatum, datumTypeEnum, token, aCallback);
                }
                else if (rootType == ETidalBrowseRoot.moods) {
                    // Mood containers always lead to playlists, so the leaf type is fixed.
                    BrowseLeafType(aDatum, root, leafType, EDatumType.Playlist, token, aCallback);
                }
                else if (rootType == ETidalBrowseRoot.featured || rootType == ETidalBrowseRoot.rising) {
                    // Featured and rising containers do not store their kind as a key read here;
                    // BrowseVariableLeafType infers it from the datum's tags.
                    BrowseVariableLeafType(aDatum, root, leafType, token, aCallback);
                }
                else {
                    Do.Assert(rootType == ETidalBrowseRoot.genres);

                    // Opening a genre builds its tabs; opening a tab (level2 present, e.g.
                    // "Artist") lists that kind of item for the genre's path.
                    if (subLeafType == null) {
                        BrowseGenresLevel1(aDatum, root, leafType, token, aCallback);
                    }
                    else {
                        EDatumType subLeafTypeEnum;
                        Do.Assert(Enum.TryParse(subLeafType, out subLeafTypeEnum));
                        BrowseLeafType(aDatum, root, leafType, subLeafTypeEnum, token, aCallback);
                    }
                }
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Artist)) {
                var artistTags = new[] { iTagManager.Audio.Artist };
                // Artist albums are sorted with ArtistAlbumComparer before being handed over. The
                // key id is parsed inside the fetch function, so a non-numeric id throws within
                // DoCreateSnapshot's try and is reported through OnError.
                CreateSortedSnapshot(() => iClient.GetArtistAlbums(uint.Parse(iFactory.Support.GetKeyId(aDatum)), EAlbumTypeFilter.ALL, token),
                    aAlbum => iFactory.CreateAlbum(aDatum, aAlbum, iFactory.Support.GetKeyId(aDatum)),
                    new ArtistAlbumComparer(iTagManager),
                    artistTags,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Album)) {
                // Album tracks are sorted by AlbumTrackComparer, and changes to either album or
                // track favourites rebuild the list.
                var albumTags = new[] { iTagManager.Audio.Album, iTagManager.Audio.Track };
                CreateSortedSnapshot(() => iClient.GetAlbumTracks(uint.Parse(iFactory.Support.GetKeyId(aDatum)), token),
                                     t => iFactory.CreateTrack(aDatum, t),
                                     new AlbumTrackComparer(iTagManager),
				                     albumTags,
                                     token,
                                     CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Playlist.Playlist)) {
                var playlistTags = new[] { iTagManager.Audio.Track, iTagManager.Playlist.Playlist };
                // Playlist tracks keep the order the service returns. The key id is passed as a
                // string here, unlike the numeric album and artist ids.
                CreateSnapshot(() => iClient.GetPlaylistTracks(iFactory.Support.GetKeyId(aDatum), token),
                               aTrack => iFactory.CreateTrack(aDatum, aTrack, false),
                               playlistTags,
                               token,
                               CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Searches the catalogue for aValue in the collection named by aTag. Results are unsorted
        /// and created with no parent datum. A tag other than track, album, artist or playlist
        /// starts no request and never calls back.
        /// </summary>
        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();
            if (iCancellationTokenSource != null) {
                iCancellationTokenSource.Cancel();
            }
            // This source is not linked to the session token, so a search is cancelled only by a
            // later call or Dispose.
            iCancellationTokenSource = new CancellationTokenSource();
            var token = iCancellationTokenSource.Token;
            var tags = new[] { aTag };

            // Tags are compared with Equals here, whereas GetListRoot compares with ==, which on
            // an interface type is reference equality.
            if (aTag.Equals(iTagManager.Audio.Track)) {
                CreateSnapshot(() => iClient.SearchTracks(aValue, token),
                               t => iFactory.CreateTrack(null, t),
                               tags,
                               token,
                               CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Album)) {
                CreateSnapshot(() => iClient.SearchAlbums(aValue, token),
                               a => iFactory.CreateAlbum(null, a),
                               tags,
                               token,
                               CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Artist)) {
                CreateSnapshot(() => iClient.SearchArtists(aValue, token),
                               a => iFactory.CreateArtist(null, a),
                               tags,
                               token,
                               CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Playlist.Playlist)) {
                CreateSnapshot(() => iClient.SearchPlaylists(aValue, token),
                               p => iFactory.CreatePlaylist(null, p),
                               tags,
                               token,
                               CreateSnapshotCallback(aCallback));
            }
        }

        public void Search(string aValue, Action aAction)
        {
            throw new NotImplementedException();
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Maps a List tag to its browse root by reference comparison against the tag manager's
        /// tags, asserting on any other tag.
        /// </summary>
        private ETidalBrowseRoot GetListRoot(ITag aTag)
        {
            if (aTag == iTagManager.Browse.Featured) {
                return ETidalBrowseRoot.featured;
            }
            if (aTag == iTagManager.Browse.Rising) {
                return ETidalBrowseRoot.rising;
            }
            if (aTag == iTagManager.Audio.Genre) {
                return ETidalBrowseRoot.genres;
            }
            if (aTag == iTagManager.Playlist.PlaylistCategory) {
                return ETidalBrowseRoot.moods;
            }
            if (aTag == iTagManager.Browse.Favourites) {
                return ETidalBrowseRoot.favourites;
            }

            Do.Assert(false);
            return (ETidalBrowseRoot)(-1);
        }

        /// <summary>
        /// Builds the featured or rising top level. All browse roots of that type are fetched as
        /// one fragment, and each root adds one container per content kind it has, titled by
        /// GetLocalisedRootName. Each container's parent is a level1 container holding the root's
        /// path, which sits under a synthetic root datum named by the root's RootType.
        /// </summary>
        private void ListTidalBrowseRoot(ETidalBrowseRoot aBrowseRoot, bool aDisplayRootName,
                                         CancellationToken aCancellationToken, Action aCallback)
        {
            CreateSnapshot(() =>
            {
                return FetchBrowseRootFragment(aBrowseRoot.ToString(), aCancellationToken)
                    .ContinueWith(fragmentTask => {
                        var containers = new List<IMediaDatum>();

                        // Example: a root with path "new" and only HasAlbums and HasTracks true
                        // yields two containers, titled NewAlbums and NewTracks; a root with no
                        // flags adds nothing. If the fragment task faulted, Result rethrows, this
                        // continuation faults, and DoCreateSnapshot reports it.
                        foreach (var root in fragmentTask.Result.Data) {
                            var fakeRootDatum = CreateListRootDatum(root.RootType);
                            var container = iFactory.CreateContainer(fakeRootDatum, kLevel1, root.Path,
                                                                     string.Empty, null);

                            // The Album or Playlist tag on these containers is what
                            // BrowseVariableLeafType later uses to choose the leaf type; the
                            // tracks container carries neither.
                            if (root.HasAlbums) {
                                containers.Add(iFactory.CreateContainer(
                                    container, "itemType", EDatumType.Album.ToString(), 
                                    GetLocalisedRootName(root, "albums"), string.Empty,
                                    new[] { iTagManager.Container.Title, iTagManager.Audio.Album }
                                ));
                            }
                            if (root.HasPlaylists) {
                                containers.Add(iFactory.CreateContainer(
                                    container, "itemType", EDatumType.Playlist.ToString(), 
                                    GetLocalisedRootName(root, "playlists"), string.Empty,
                                    new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist }
                                ));
                            }
                            if (root.HasTracks) {
                                containers.Add(iFactory.CreateContainer(
                                    container, "itemType", EDatumType.Track.ToString(), 
                                    GetLocalisedRootName(root, "tracks"), string.Empty,
                                    new[] { iTagManager.Container.Title }
                                ));
                            }
                        }

                        // The items are already datums, so the factory passed below returns each
                        // unchanged. With an empty tag array, no favourites change ever matches,
                        // so this list is built once.
                        return (ISnapshot<IMediaDatum>)new ListSnapshot<IMediaDatum>(containers);
                    }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Current);
            }, datum => datum, new ITag[0], aCancellationToken, CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Picks a localised title by content kind and path. Example: path "top" with kind
        /// "playlists" has no case, so the root's own Name is returned, while "exclusive" only has
        /// a playlists title.
        /// </summary>
        private string GetLocalisedRootName(IBrowseRoot aRoot, string aType)
        {
            switch (aType)
            {
                case "albums":
                    switch (aRoot.Path)
                    {
                        case kNew: return iLocalisation.NewAlbums;
                        case kRecommended: return iLocalisation.RecommendedAlbums;
                        case kTop: return iLocalisation.TopAlbums;
                        case kLocal: return iLocalisation.LocalAlbums;
                        default: return aRoot.Name;
                    }
                case "playlists":
                    switch (aRoot.Path)
                    {
                        case kNew: return iLocalisation.NewPlaylists;
                        case kRecommended: return iLocalisation.RecommendedPlaylists;
                        case kLocal: return iLocalisation.LocalPlaylists;
                        case kExclusive: return iLocalisation.ExclusivePlaylists;
                        default: return aRoot.Name;
                    }
                case "tracks":
                    switch (aRoot.Path)
                    {
                        case kNew: return iLocalisation.NewTracks;
                        case kRecommended: return iLocalisation.RecommendedTracks;
                        case kTop: return iLocalisation.TopTracks;
                        case kLocal: return iLocalisation.LocalTracks;
                        default: return aRoot.Name;
                    }
                default: return aRoot.Name;
            }
        }

        /// <summary>
        /// Builds the favourites top level locally, with no service call. It makes five containers
        /// under a synthetic favourites root, and two are level1 Playlist; BrowseFavouritesLevel1
        /// tells those two apart by title.
        /// </summary>
        private void ListFavourites(CancellationToken aCancellationToken, Action aCallback)
        {
            var fakeRootDatum = CreateListRootDatum(ETidalBrowseRoot.favourites.ToString());
            CreateSnapshot(() =>
            {
                var containers = new List<IMediaDatum>
                {
                    iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.Album.ToString(),
                        iLocalisation.FavouriteAlbums, string.Empty,
                        new[] { iTagManager.Container.Title, iTagManager.Audio.Album, iTagManager.Browse.Favourites,
                                iTagManager.Browse.Sortable }),
                    iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.Artist.ToString(),
                        iLocalisation.FavouriteArtists, string.Empty,
                        new[] { iTagManager.Container.Title, iTagManager.Audio.Artist, iTagManager.Audio.Album,
                                iTagManager.Browse.Favourites, iTagManager.Browse.Sortable }),
                    iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.Playlist.ToString(),
                        iLocalisation.FavouritePlaylists, string.Empty,
                        new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist, iTagManager.Browse.Favourites,
                                iTagManager.Browse.Sortable }),
                    iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.Track.ToString(),
                        iLocalisation.FavouriteTracks, string.Empty,
                        new[] { iTagManager.Container.Title, iTagManager.Audio.Tracks, iTagManager.Browse.Favourites,
                                iTagManager.Browse.Sortable }),
                    iFactory.CreateContainer(fakeRootDatum, kLevel1, EDatumType.Playlist.ToString(),
                        iLocalisation.UserPlaylists, string.Empty,
                        new[] { iTagManager.Container.Title, iTagManager.Playlist.Playlist, iTagManager.Browse.Favourites,
                                iTagManager.Browse.Sortable }),
                };

                // Wrapped in a completed task so it takes the same CreateSnapshot path as fetched
                // listings.
                return Task.FromResult((ISnapshot<IMediaDatum>)new ListSnapshot<IMediaDatum>(containers));
            }, aDatum2 => aDatum2, new ITag[0], aCancellationToken, CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Lists one container per genre browse root, each with level1 set to the genre path, the
        /// root's low-resolution artwork and the Genre and Folder tags. A fresh synthetic genres
        /// root datum is created for every item.
        /// </summary>
        private void ListGenres(CancellationToken aCancellationToken, Action aCallback)
        {
            var tags = new[] { iTagManager.Audio.Genre, iTagManager.System.Folder };
            CreateSnapshot(() => iClient.GetBrowseRoots(ETidalBrowseRoot.genres.ToString(), aCancellationToken),
                aBrowseRoot => {
                    var artwork = GetArtworkUri(aBrowseRoot);
                    return iFactory.CreateContainer(CreateListRootDatum(ETidalBrowseRoot.genres.ToString()),
                        kLevel1, aBrowseRoot.Path, aBrowseRoot.Name, artwork, tags);
                }, new ITag[0], aCancellationToken, CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Same shape as ListGenres but for mood roots, whose containers Browse sends straight to
        /// playlist listings.
        /// </summary>
        private void ListPlaylists(CancellationToken aCancellationToken, Action aCallback)
        {
            var tags = new[] { iTagManager.Container.Title, iTagManager.Playlist.PlaylistCategory };
            CreateSnapshot(() => iClient.GetBrowseRoots(ETidalBrowseRoot.moods.ToString(), aCancellationToken),
                aBrowseRoot => {
                    var artwork = GetArtworkUri(aBrowseRoot);
                    return iFactory.CreateContainer(CreateListRootDatum(ETidalBrowseRoot.moods.ToString()),
                        kLevel1, aBrowseRoot.Path, aBrowseRoot.Name, artwork, tags);
                }, new ITag[0], aCancellationToken, CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Turns the callback-based snapshot Read into a task. It fetches the browse roots of aType
        /// and reads items 0 to Total as one fragment. A faulted fetch faults the returned task,
        /// and an error during Read faults it too.
        /// </summary>
        private Task<IFragment<IBrowseRoot>> FetchBrowseRootFragment(string aType, CancellationToken aCancellationToken)
        {
            var tcs = new TaskCompletionSource<IFragment<IBrowseRoot>>();
            iClient.GetBrowseRoots(aType, aCancellationToken).ContinueWith(t => {
                if (t.IsFaulted) {
                    tcs.SetException(t.Exception);
                }
                else if (t.IsCanceled) {
                    tcs.SetCanceled();
                }
                else {
                    var snapshot = t.Result;
                    // Reading from 0 to Total asks for the whole list in one fragment, so callers
                    // treat that fragment as complete.
                    snapshot.Read(0, snapshot.Total, aCancellationToken, aFragment => {
                        tcs.SetResult(aFragment);
                    }, aException => {
                        tcs.SetException(aException);
                    }, () => {
                    });
                }
            }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            return tcs.Task;
        }

        /// <summary>
        /// Infers the leaf kind from tags set by ListTidalBrowseRoot: an Album tag gives albums, a
        /// Playlist tag gives playlists, and anything else, such as the tracks container tagged
        /// only Title, gives tracks.
        /// </summary>
        private void BrowseVariableLeafType(IMediaDatum aDatum, string aRoot, string aPath,
                                            CancellationToken aCancellationToken, Action aCallback)
        {
            EDatumType leafType;

            if (aDatum.Type.Contains(iTagManager.Audio.Album)) {
                leafType = EDatumType.Album;
            }
            else if (aDatum.Type.Contains(iTagManager.Playlist.Playlist)) {
                leafType = EDatumType.Playlist;
            }
            else {
                leafType = EDatumType.Track;
            }

            BrowseLeafType(aDatum, aRoot, aPath, leafType, aCancellationToken, aCallback);
        }

        /// <summary>
        /// Lists the user's favourites of one kind. Each branch signals the favourites manager for
        /// its collection with true before the listing. CreateSnapshot then signals and watches the
        /// same tag, so changing a favourite of that kind rebuilds the list.
        /// </summary>
        private void BrowseFavouritesLevel1(IMediaDatum aDatum, EDatumType aLeafType, 
                                            CancellationToken aCancellationToken, Action aCallback)
        {
            switch (aLeafType)
            {
                case EDatumType.Album: {
                    iFavouritesManager.Signal(iTagManager.Audio.Album, true);
                    var tags = new[] { iTagManager.Audio.Album };
                    CreateSnapshot(() => iClient.GetUserFavouriteAlbums(null, aCancellationToken),
                                   aItem => iFactory.CreateAlbum(aDatum, aItem), tags,
                                   aCancellationToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                case EDatumType.Artist: {
                    iFavouritesManager.Signal(iTagManager.Audio.Artist, true);
                    var tags = new[] { iTagManager.Audio.Artist };
                    CreateSnapshot(() => iClient.GetUserFavouriteArtists(null, aCancellationToken),
                                   aItem => iFactory.CreateArtist(aDatum, aItem), tags,
                                   aCancellationToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                case EDatumType.Playlist: {
                    iFavouritesManager.Signal(iTagManager.Playlist.Playlist, true);

                    var tags = new[] { iTagManager.Playlist.Playlist };
                    // Falls back to the Id tag when there is no Title; a datum missing both gives
                    // a null title value.
                    var title = aDatum[iTagManager.Container.Title] ??
                                aDatum[iTagManager.Container.Id];
                    var titleValue = title?.Value;
                    // Both Playlist containers from ListFavourites share level1, so only the
                    // localised title separates favourite playlists from the user's own. Any other
                    // title, including null, lists the user's playlists.
                    if (titleValue == iLocalisation.FavouritePlaylists) {
                        CreateSnapshot(() => iClient.GetUserFavouritePlaylists(null, aCancellationToken),
                                       aItem => iFactory.CreatePlaylist(aDatum, aItem), tags,
                                       aCancellationToken, CreateSnapshotCallback(aCallback));
                    }
                    else {
                        CreateSnapshot(() => iClient.GetUserPlaylists(null, aCancellationToken),
                                       aItem => iFactory.CreatePlaylist(aDatum, aItem), tags,
                                       aCancellationToken, CreateSnapshotCallback(aCallback));
                    }
                    break;
                }
                case EDatumType.Track: {
                    iFavouritesManager.Signal(iTagManager.Audio.Track, true);
                    var tags = new[] { iTagManager.Audio.Track };
                    CreateSnapshot(() => iClient.GetUserFavouriteTracks(null, aCancellationToken),
                                   aItem => iFactory.CreateTrack(aDatum, aItem), tags,
                                   aCancellationToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                default:
                    Do.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Opens one genre. It refetches all browse roots under aRoot, finds the one whose path
        /// equals aPath, and builds up to four tabs under aDatum (albums, artists, playlists,
        /// tracks), each with level2 set to its datum type. Every tab reuses the genre's artwork
        /// and carries Folder plus the leaf tags from AppendTagsForLeafType.
        /// </summary>
        private void BrowseGenresLevel1(IMediaDatum aDatum, string aRoot, string aPath,
                                        CancellationToken aCancellationToken, Action aCallback)
        {
            CreateSnapshot(() =>
            {
                return iClient.GetBrowseRoots(aRoot, aCancellationToken).ContinueWith(t => {
                        if (t.IsFaulted) {
                            // Rethrowing the base exception faults this continuation, so
                            // DoCreateSnapshot reports the fault.
                            throw t.Exception.GetBaseException();
                        }

                        var snapshot = t.Result;
                        IFragment<IBrowseRoot> fragment = null;
                        // Read answers through callbacks, so this continuation blocks its worker
                        // thread on the event until the fragment or error callback fires. An error
                        // is passed to OnError immediately.
                        using (var waitHandle = new ManualResetEventSlim(false))
                        {
                            snapshot.Read(0, snapshot.Total, aCancellationToken, aFragment => {
                                fragment = aFragment;
                                waitHandle.Set();
                            }, aException => {
                                OnError(aException);
                                waitHandle.Set();
                            }, () => {
                            });
                            waitHandle.Wait();
                        }

                        // Single throws if no root, or more than one root, has this path; the
                        // throw faults the task and is reported like any fetch error.
                        var root = fragment.Data.Where(x => x.Path == aPath).Single();
                        var containers = new List<IMediaDatum>();
                        // The artwork value is taken from the genre container, which ListGenres
                        // filled from the browse root's low-resolution artwork.
                        var artworkTag = aDatum[iTagManager.Container.Artwork].Value;

                        if (root.HasAlbums) {
                            containers.Add(iFactory.CreateContainer(
                                aDatum, kLevel2, EDatumType.Album.ToString(),
                                iLocalisation.AlbumTab, artworkTag, AppendTagsForLeafType(EDatumType.Album,
                                    CreateMixedContentTypeMarker())));
                        }
                        if (root.HasArtists) {
                            containers.Add(iFactory.CreateContainer(
                                aDatum, kLevel2, EDatumType.Artist.ToString(),
                                iLocalisation.ArtistTab, artworkTag, AppendTagsForLeafType(EDatumType.Artist,
                                    CreateMixedContentTypeMarker())));
                        }
                        if (root.HasPlaylists) {
                            containers.Add(iFactory.CreateContainer(
                                aDatum, kLevel2, EDatumType.Playlist.ToString(),
                                iLocalisation.PlaylistTab, artworkTag, AppendTagsForLeafType(EDatumType.Playlist,
                                    CreateMixedContentTypeMarker())));
                        }
                        if (root.HasTracks) {
                            containers.Add(iFactory.CreateContainer(
                                aDatum, kLevel2, EDatumType.Track.ToString(),
                                iLocalisation.TrackTab, artworkTag, AppendTagsForLeafType(EDatumType.Track,
                                    CreateMixedContentTypeMarker())));
                        }

                        ISnapshot<IMediaDatum> result = new ListSnapshot<IMediaDatum>(containers);

                        return result;
                    }, aCancellationToken);
            }, datum => {
                return datum;
            }, new ITag[0], aCancellationToken, CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Lists items of one kind for a root and path, where only the tag of that kind is watched.
        /// Example: root "genres", a genre's path and Artist call BrowseArtists and build artist
        /// datums under aDatum.
        /// </summary>
        private void BrowseLeafType(IMediaDatum aDatum, string aRoot, string aPath,
                                    EDatumType aDatumType, CancellationToken aToken, Action aCallback)
        {
            switch (aDatumType)
            {
                case EDatumType.Album: {
                    var tags = new[] { iTagManager.Audio.Album };
                    CreateSnapshot(() => iClient.BrowseAlbums(aRoot, aPath, aToken),
                        aItem => iFactory.CreateAlbum(aDatum, aItem), tags, aToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                case EDatumType.Artist: {
                    var tags = new[] { iTagManager.Audio.Artist };
                    CreateSnapshot(() => iClient.BrowseArtists(aRoot, aPath, aToken),
                        aItem => iFactory.CreateArtist(aDatum, aItem), tags, aToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                case EDatumType.Playlist: {
                    var tags = new[] { iTagManager.Playlist.Playlist };
                    CreateSnapshot(() => iClient.BrowsePlaylists(aRoot, aPath, aToken),
                        aItem => iFactory.CreatePlaylist(aDatum, aItem), tags, aToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                case EDatumType.Track: {
                    var tags = new[] { iTagManager.Audio.Track };
                    CreateSnapshot(() => iClient.BrowseTracks(aRoot, aPath, aToken),
                        aItem => iFactory.CreateTrack(aDatum, aItem), tags, aToken, CreateSnapshotCallback(aCallback));
                    break;
                }
                default:
                    Do.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// Folder tag placed first on every genre tab.
        /// </summary>
        private ITag[] CreateMixedContentTypeMarker()
        {
            return new[] { iTagManager.System.Folder };
        }

        /// <summary>
        /// Builds a tag list from the container tags followed by the leaf kind's tags. Example:
        /// Artist with the Folder marker gives Folder, Artist, Album. Null or empty container tags
        /// give only the leaf tags, and an unlisted kind adds nothing.
        /// </summary>
        private ITag[] AppendTagsForLeafType(EDatumType aLeafType, params ITag[] aContainerTags)
        {
            var tags = new List<ITag>();
            if (aContainerTags != null && aContainerTags.Length > 0) {
                tags.AddRange(aContainerTags);
            }

            switch (aLeafType)
            {
                case EDatumType.Album:
                    tags.Add(iTagManager.Audio.Album);
                    break;
                case EDatumType.Artist:
                    tags.Add(iTagManager.Audio.Artist);
                    tags.Add(iTagManager.Audio.Album);
                    break;
                case EDatumType.Playlist:
                    tags.Add(iTagManager.Playlist.Playlist);
                    break;
                case EDatumType.Track:
                    tags.Add(iTagManager.Audio.Track);
                    break;
            }
            return tags.ToArray();
        }

        private string GetArtworkUri(IBrowseRoot aRoot)
        {
            return aRoot.ArtworkUri(EArtworkResolution.Low);
        }

        /// <summary>
        /// Synthetic parentless datum whose root key holds aRootType. Browse parses that back into
        /// ETidalBrowseRoot, so the name has to match an enum member.
        /// </summary>
        private IMediaDatum CreateListRootDatum(string aRootType)
        {
            return iFactory.CreateContainer(null, kRoot, aRootType, aRootType, null);
        }

        /// <summary>
        /// Runs on the watchable thread, makes the delivered snapshot the current one, then calls
        /// the caller back so Snapshot already returns it.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback)
        {
            return aSnapshot => {
                iWatchableThread.Assert();

                iTidalSnapshot = aSnapshot;
                aCallback();
            };
        }

        /// <summary>
        /// Adds a sort step between DoCreateSnapshot and the caller. Each delivered snapshot is
        /// sorted with aComparer, and the sorted result is scheduled back onto the watchable
        /// thread. It is passed on only if the request was not cancelled meanwhile.
        /// </summary>
        private void CreateSortedSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn,
            IComparer<IMediaDatum> aComparer, IEnumerable<ITag> favouritesToWatch, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            Action<IWatchableSnapshot<IMediaDatum>> sortedCallback = aSnapshot => {
                Task<IWatchableSnapshot<IMediaDatum>> sortedSnapshotTask = aSnapshot.Sort(aComparer, aCancellationToken);
                sortedSnapshotTask.ContinueWith((task) => {
                    if (task.IsFaulted) {
                        // Errors from a cancelled request are dropped, so a superseded browse
                        // raises no error.
                        if (!aCancellationToken.IsCancellationRequested) {
                            OnError(task.Exception.InnerException);
                        }
                        return;
                    }
                    iWatchableThread.Schedule(() => {
                        if (!aCancellationToken.IsCancellationRequested) {
                            aCallback(task.Result);
                        }
                    });
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);
            };
            CreateSnapshot(aSnapshotFn, aFactoryFn, favouritesToWatch, aCancellationToken, sortedCallback);
        }

        /// <summary>
        /// Runs on the watchable thread and is skipped after disposal. First the previous listing's
        /// subscription is dropped so it cannot rebuild an old listing. Then each watched tag is
        /// signalled to seed favourite state, a subscription is made that refetches on changes, and
        /// the first fetch runs. Each refetch calls aCallback again, replacing the session
        /// snapshot.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn,
            IEnumerable<ITag> favouritesToWatch, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            iWatchableThread.Schedule(() => {
                iDisposeHandler.WhenNotDisposed(() => {
                    if (iFavouritesWatcher != null) {
                        iFavouritesWatcher.Dispose();
                        iFavouritesWatcher = null;
                    }

                    // Seeding favourites initially.
                    foreach (var tag in favouritesToWatch) {
                        iFavouritesManager.Signal(tag);
                    }

                    // Example: for album tracks the watched tags are Album and Track. A change
                    // reporting the Track collection refetches, while one reporting only Playlist
                    // is ignored.
                    iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange
                        .Where(updatedCollections => favouritesToWatch.Any(x => updatedCollections.Contains(x)))
                        .Subscribe(_ =>
                        {
                            DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback);
                        });

                    DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback);
                });
            });
        }

        /// <summary>
        /// Runs one fetch. On success the result is wrapped in a WatchableSnapshot that maps items
        /// through aFactoryFn and reports errors via OnError, then handed to aCallback on the
        /// watchable thread; a null result gives no callback. Faults, and synchronous throws from
        /// aSnapshotFn, are reported, and cancellation suppresses every outcome.
        /// </summary>
        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn,
            CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            try {
                var task = aSnapshotFn();

                task.ContinueWith(aTask => {
                    iWatchableThread.Schedule(() => {
                        // Checked on the watchable thread because a newer request may have
                        // cancelled this one after the fetch finished.
                        if (aCancellationToken.IsCancellationRequested) {
                            return;
                        }
                        if (aTask.Result != null) {
                            aCallback(new WatchableSnapshot<T>(iWatchableThread, aTask.Result, aFactoryFn,
                                                                     OnError, () => {}));
                        }
                    });
                }, aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

                // NotOnRanToCompletion runs this for faulted and cancelled tasks, but only faults
                // are reported.
                task.ContinueWith(t => {
                    if (t.IsFaulted) {
                        var exception = t.Exception;
                        if (!aCancellationToken.IsCancellationRequested) {
                            OnError(exception.InnerException);
                        }
                    }
                }, TaskContinuationOptions.NotOnRanToCompletion);
            }
            catch (Exception e) {
                if (!aCancellationToken.IsCancellationRequested) {
                    // Reports the wrapped exception when there is one, otherwise the thrown
                    // exception itself.
                    OnError(e.InnerException ?? e);
                }
            }
        }

        /// <summary>
        /// Can be called from any thread. It moves to the watchable thread, drops the error if the
        /// session is disposed, and passes the innermost exception to the Error action.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(() => {
                iDisposeHandler.WhenNotDisposed(() => {
                    if (iErrorAction != null) {
                        iErrorAction(aException.GetBaseException());
                    }
                });
            });
        }

        /// <summary>
        /// Must run on the watchable thread. The handler is disposed first so queued
        /// WhenNotDisposed work in CreateSnapshot and OnError is skipped. Then the in-flight
        /// request is cancelled and the favourites subscription dropped, so no further rebuilds
        /// start.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();
            iDisposeHandler.Dispose();
            if (iCancellationTokenSource != null) {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }
            if (iFavouritesWatcher != null) {
                iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;
            }
        }
    }
}
