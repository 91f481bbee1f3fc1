/*
 * Serves a Qobuz-backed media browsing session. List, Browse and Match each turn a tag or datum
 * into a request, fetch items through the Qobuz client factory, map them to IMediaDatum values
 * with QobuzMediaDatumFactory, and return the result as a watchable snapshot. Fixed menus
 * (featured, My Qobuz, genre sections, favourite and purchased sections) are built locally as
 * containers whose kRoot, kLevel1 and kLevel2 values record where they sit, and Browse reads those
 * values back to choose the next fetch. Each public request runs on the watchable thread, cancels
 * the previous request, and goes through CreateSnapshot and DoCreateSnapshot. Those two methods
 * also refetch when watched favourites change. The newest snapshot is kept for the Snapshot
 * property, errors go to the Error action, and Dispose stops pending work.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os.App;
using System.Collections.Generic;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// One session holds at most one live request. Each List, Browse or Match call replaces the
    /// cancellation source, the favourites subscription and, once its fetch completes, the stored
    /// snapshot.
    /// </summary>
    internal class QobuzMediaEndpointSession : IMediaEndpointSession
    {
        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly QobuzClientFactory iQobuzClientFactory;
        private readonly QobuzMediaDatumFactory iFactory;
        /// <summary>
        /// Guards scheduled work and the Snapshot getter. Work wrapped in WhenNotDisposed is
        /// expected to be skipped once Dispose has run.
        /// </summary>
        private readonly DisposeHandler iDisposeHandler;
        private readonly ILocalisation iLocalisation;
        /// <summary>
        /// Session-wide token from the owner. Every per-request source is linked to it, so
        /// cancelling it also cancels any request in flight.
        /// </summary>
        private readonly CancellationToken iCancellationToken;
        private readonly IFavouritesManager iFavouritesManager;
        /// <summary>
        /// Set only through the Error property. While it is null, OnError drops exceptions.
        /// </summary>
        private Action<Exception> iErrorAction;
        /// <summary>
        /// Source for the current request only. RefreshCancellationToken cancels it and replaces it
        /// on every List, Browse and Match call.
        /// </summary>
        private CancellationTokenSource iCancellationTokenSource;
        /// <summary>
        /// Subscription that refetches the current listing when a watched favourites collection
        /// changes. It belongs to the most recent CreateSnapshot call and is disposed before a new
        /// one is made.
        /// </summary>
        private IDisposable iFavouritesWatcher;

        /// <summary>
        /// kRoot, kLevel1 and kLevel2 are path keys stored on containers. The remaining constants
        /// are values placed under those keys, and the featured ones are also passed as the path
        /// key to GetFeaturedAlbums and GetFeaturedPlaylists.
        /// </summary>
        internal const string kRoot = "root";
        internal const string kLevel1 = "level1";
        internal const string kLevel2 = "level2";
        internal const string kNewReleases = "new-releases-full";
        internal const string kEditorPicks = "editor-picks";
        internal const string kMostStreamed = "most-streamed";
        internal const string kBestSellers = "best-sellers";
        internal const string kPressAwards = "press-awards";
        internal const string kFavourites = "favourites";
        internal const string kPurchased = "purchased";
        /// <summary>
        /// kPlaylist marks the My Qobuz user playlists entry at level1. kPlaylists marks the genre
        /// playlists section at level2; the two are matched in different places.
        /// </summary>
        internal const string kPlaylist = "playlist";
        internal const string kPlaylists = "playlists";
        internal const string kTrending = "trending";
        internal const string kTopAlbums = "top-albums";

        /// <summary>
        /// Newest snapshot delivered by CreateSnapshotCallback. It stays null until the first fetch
        /// of the session completes.
        /// </summary>
        private IWatchableSnapshot<IMediaDatum> iSnapshot = null;

        public QobuzMediaEndpointSession(ITagManager aTagManager, IWatchableThread aWatchableThread, QobuzClientFactory aClientFactory, ILocalisation aLocalisation, CancellationToken aCancellationToken, IFavouritesManager aFavouritesManager, QobuzMediaDatumFactory aFactory)
        {
            iTagManager = aTagManager;
            iFavouritesManager = aFavouritesManager;
            iWatchableThread = aWatchableThread;
            iQobuzClientFactory = aClientFactory;
            iDisposeHandler = new DisposeHandler();
            iLocalisation = aLocalisation;
            iCancellationToken = aCancellationToken;
            iFactory = aFactory;
        }

        /// <summary>
        /// Entry point for a top-level browse tag. The tag is mapped to an EQobuzBrowseRoot, and a
        /// parentless container carrying that root's name under kRoot is created so that every
        /// child can later be traced back to its root.
        /// </summary>
        public void List(ITag aTag, Action aCallback)
        {
            iWatchableThread.Assert();

            // Done before anything else so that results still in flight from the previous request
            // are ignored once they arrive.
            CancellationToken token = RefreshCancellationToken();
            EQobuzBrowseRoot root = GetListRoot(aTag);
            // The root's enum name is stored as the value because BrowseContainer parses it back
            // with Enum.Parse. Storing any other string would make that parse throw.
            IMediaDatum fakeRootDatum = iFactory.CreateContainer(null, kRoot, root.ToString(), root.ToString(), null, new ITag[]{}, null);

            // featured, genres and myQobuz open a local menu. The other six roots fetch a featured
            // album or playlist list straight away, using the same keys that ListFeatured gives
            // its children.
            if (root == EQobuzBrowseRoot.featured)
            {
                ListFeatured(fakeRootDatum, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.genres)
            {
                ListGenres(fakeRootDatum, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.myQobuz)
            {
                ListMyQobuz(fakeRootDatum, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.newReleases)
            {
                CreateFeaturedAlbumsSnapshot(fakeRootDatum, kNewReleases, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.qobuzPlaylists)
            {
                CreateFeaturedPlaylistsSnapshot(fakeRootDatum, kEditorPicks, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.mostStreamed)
            {
                CreateFeaturedAlbumsSnapshot(fakeRootDatum, kMostStreamed, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.bestSellers)
            {
                CreateFeaturedAlbumsSnapshot(fakeRootDatum, kBestSellers, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.qobuzPicks)
            {
                CreateFeaturedAlbumsSnapshot(fakeRootDatum, kEditorPicks, token, aCallback);
            }
            else if (root == EQobuzBrowseRoot.pressAwards)
            {
                CreateFeaturedAlbumsSnapshot(fakeRootDatum, kPressAwards, token, aCallback);
            }
            else
            {
                // GetListRoot only returns the nine handled roots or the value cast from -1, so
                // this branch is reached only for a tag it did not recognise.
                Do.Assert(false);
            }
        }

        /// <summary>
        /// Compares by reference against the tag manager's Browse tags. A tag that matches none of
        /// the nine asserts and returns the value cast from -1.
        /// </summary>
        private EQobuzBrowseRoot GetListRoot(ITag aTag)
        {
            if (aTag == iTagManager.Browse.Featured)
            {
                return EQobuzBrowseRoot.featured;
            }
            else if (aTag == iTagManager.Browse.Genres)
            {
                return EQobuzBrowseRoot.genres;
            }
            else if (aTag == iTagManager.Browse.UserContent)
            {
                return EQobuzBrowseRoot.myQobuz;
            }
            else if (aTag == iTagManager.Browse.New)
            {
                return EQobuzBrowseRoot.newReleases;
            }
            else if (aTag == iTagManager.Browse.Playlists)
            {
                return EQobuzBrowseRoot.qobuzPlaylists;
            }
            else if (aTag == iTagManager.Browse.Popular)
            {
                return EQobuzBrowseRoot.mostStreamed;
            }
            else if (aTag == iTagManager.Browse.BestSellers)
            {
                return EQobuzBrowseRoot.bestSellers;
            }
            else if (aTag == iTagManager.Browse.EditorPicks)
            {
                return EQobuzBrowseRoot.qobuzPicks;
            }
            else if (aTag == iTagManager.Browse.Press)
            {
                return EQobuzBrowseRoot.pressAwards;
            }

            Do.Assert(false);
            return (EQobuzBrowseRoot)(-1);
        }

        /// <summary>
        /// Builds the featured menu locally, with no network call. Every child sits at kLevel1
        /// under the featured root, and Browse later sends it to BrowseDiscover.
        /// </summary>
        private void ListFeatured(IMediaDatum fakeRootDatum, CancellationToken token, Action aCallback)
        {
            CreateSnapshot(
                () =>
                {
                    string artwork = string.Empty;
                    // kEditorPicks appears twice. The QobuzPlaylists entry carries the
                    // Playlist.Playlist tag and the QobuzPicks entry carries Audio.Album, and
                    // BrowseDiscover uses that tag to choose a playlist fetch or an album fetch
                    // for the same key.
                    List<IMediaDatum> children = new List<IMediaDatum>
                                         {
                                             iFactory.CreateContainer(fakeRootDatum, kLevel1, kNewReleases, iLocalisation.NewReleases, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                             iFactory.CreateContainer(fakeRootDatum, kLevel1, kEditorPicks, iLocalisation.QobuzPlaylists, artwork, new[] {iTagManager.Container.Title, iTagManager.Playlist.Playlist}, null),
                                             iFactory.CreateContainer(fakeRootDatum, kLevel1, kMostStreamed, iLocalisation.MostStreamed, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                             iFactory.CreateContainer(fakeRootDatum, kLevel1, kBestSellers, iLocalisation.BestSellers, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                             iFactory.CreateContainer(fakeRootDatum, kLevel1, kEditorPicks, iLocalisation.QobuzPicks, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                             iFactory.CreateContainer(fakeRootDatum, kLevel1, kPressAwards, iLocalisation.PressAwards, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null)
                                         };
                    // A finished task wraps the fixed list, so DoCreateSnapshot handles it the
                    // same way as a network result. The identity mapping passes the datums through
                    // as they are.
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(children));
                },
                aDatum2 => aDatum2,
                new ITag[] { },
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Fetches the genre list and turns each genre into a kLevel1 container whose value is the
        /// numeric genre id. BrowseGenres later reads that id back as level1.
        /// </summary>
        private void ListGenres(IMediaDatum fakeRootDatum, CancellationToken token, Action aCallback)
        {
            ITag[] tags = new[] {iTagManager.Container.Title, iTagManager.Browse.Genres};
            CreateSnapshot(
                () => iQobuzClientFactory.GenreClient.GetBrowseGenres(token),
                genre =>
                {
                    IMediaDatum container = iFactory.CreateContainer(fakeRootDatum, kLevel1, genre.Id.ToString(), genre.Name, string.Empty, tags, null);
                    return container;
                },
                new ITag[] { },
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Builds the three My Qobuz entries locally. Their kLevel1 values (kFavourites, kPlaylist,
        /// kPurchased) are the cases that BrowseMyQobuz switches on.
        /// </summary>
        private void ListMyQobuz(IMediaDatum fakeRootDatum, CancellationToken token, Action aCallback)
        {
            CreateSnapshot(
                () =>
                {
                    List<IMediaDatum> l = new List<IMediaDatum>
                                          {
                                              iFactory.CreateContainer(fakeRootDatum, kLevel1, kFavourites, iLocalisation.Favourites, string.Empty, new[] {iTagManager.Container.Title, iTagManager.System.Folder, iTagManager.Browse.Favourites}, null),
                                              iFactory.CreateContainer(fakeRootDatum, kLevel1, kPlaylist, iLocalisation.UserPlaylists, string.Empty, new[] {iTagManager.Container.Title, iTagManager.Playlist.Playlist, iTagManager.Browse.Sortable}, null),
                                              iFactory.CreateContainer(fakeRootDatum, kLevel1, kPurchased, iLocalisation.Purchased, string.Empty, new[] {iTagManager.Container.Title, iTagManager.System.Folder}, null)
                                          };
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(l));
                },
                aDatum2 => aDatum2,
                new ITag[] { },
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Entry point for opening a datum. Containers made by this session are routed by their
        /// stored path. Any other datum (artist, album or playlist item) is routed by its tags in
        /// BrowseLeafType.
        /// </summary>
        public void Browse(IMediaDatum aDatum, Action aCallback)
        {
            iWatchableThread.Assert();

            CancellationToken token = RefreshCancellationToken();

            EDatumType type = iFactory.Support.GetDatumType(aDatum);

            if (type == EDatumType.Container)
            {
                BrowseContainer(aDatum, token, aCallback);
            }
            else
            {
                BrowseLeafType(aDatum, token, aCallback);
            }
        }

        /// <summary>
        /// Every container here must have kRoot and kLevel1 somewhere on its path. kLevel2 is
        /// present only once a second-level section has been chosen.
        /// </summary>
        private void BrowseContainer(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string root = iFactory.Support.Search(aDatum, kRoot);
            Do.Assert(root != null);

            // Enum.Parse throws ArgumentException for any string that is not a member name of
            // EQobuzBrowseRoot. This is why List stores root.ToString().
            EQobuzBrowseRoot rootEnum = (EQobuzBrowseRoot)Enum.Parse(typeof(EQobuzBrowseRoot), root);

            string level1 = iFactory.Support.Search(aDatum, kLevel1);
            Do.Assert(level1 != null);
            string level2 = iFactory.Support.Search(aDatum, kLevel2); // Could be null;

            // The six direct featured roots never reach here, because their listings contain
            // albums or playlists rather than containers. Only the featured, genres and myQobuz
            // menus produce containers.
            if (rootEnum == EQobuzBrowseRoot.featured)
            {
                BrowseDiscover(aDatum, level1, token, aCallback);
            }
            else if (rootEnum == EQobuzBrowseRoot.genres)
            {
                BrowseGenres(aDatum, level1, level2, token, aCallback);
            }
            else if (rootEnum == EQobuzBrowseRoot.myQobuz)
            {
                BrowseMyQobuz(aDatum, level1, level2, token, aCallback);
            }
            else
            {
                Do.Assert(false);
            }
        }

        /// <summary>
        /// Tags are checked in the order artist, album, playlist. A datum carrying more than one of
        /// these is handled by the first match. A datum with none of them starts no fetch and its
        /// callback is never called.
        /// </summary>
        private void BrowseLeafType(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            if (aDatum.Type.Contains(iTagManager.Audio.Artist))
            {
                ITag[] tags = new[] { iTagManager.Audio.Artist };
                CreateSnapshot(
                    () => iQobuzClientFactory.ArtistClient.GetArtistAlbums(uint.Parse(iFactory.Support.GetKeyId(aDatum)), token),
                    a => iFactory.CreateAlbum(aDatum, a),
                    tags,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                // Album and Track are both watched for favourites changes, so a change to either
                // collection refetches the track list.
                ITag[] tags = new[] { iTagManager.Audio.Album, iTagManager.Audio.Track };
                CreateSnapshot(
                    () => iQobuzClientFactory.AlbumClient.GetAlbumTracks(iFactory.Support.GetKeyId(aDatum), token),
                    t => iFactory.CreateTrack(aDatum, t),
                    tags,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Playlist.Playlist))
            {
                ITag[] tags = new[] {iTagManager.Audio.Track};
                CreateSnapshot(
                    () => iQobuzClientFactory.PlaylistClient.GetPlaylistTracks(iFactory.Support.GetKeyId(aDatum), token),
                    aTrack => iFactory.CreateTrack(aDatum, aTrack, false),
                    tags,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Chooses by tag rather than by level1, because kEditorPicks alone cannot tell the album
        /// list from the playlist list (see ListFeatured).
        /// </summary>
        private void BrowseDiscover(IMediaDatum aDatum, string level1, CancellationToken token, Action aCallback)
        {
            if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                CreateFeaturedAlbumsSnapshot(aDatum, level1, token, aCallback);
            }
            else
            {
                CreateFeaturedPlaylistsSnapshot(aDatum, level1, token, aCallback);
            }
        }

        /// <summary>
        /// Genre paths have two levels. A missing level2 means the genre itself was opened, so its
        /// sections are listed; otherwise a section inside the genre was opened.
        /// </summary>
        private void BrowseGenres(IMediaDatum aDatum, string level1, string level2, CancellationToken token, Action aCallback)
        {
            if (level2 == null)
            {
                CreateGenreSections(aDatum, token, aCallback);
            }
            else // Leaf level
            {
                string genreId = level1; // Top level folder is actually the genre
                BrowseGenreLeafs(aDatum, genreId, token, aCallback);
            }
        }

        /// <summary>
        /// Builds the six genre sections locally, as kLevel2 children of the genre container.
        /// BrowseGenreLeafs matches their values to choose the genre-specific fetch.
        /// </summary>
        private void CreateGenreSections(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string artwork = string.Empty;

            CreateSnapshot(
                () =>
                {
                    List<IMediaDatum> l = new List<IMediaDatum>
                                          {
                                              iFactory.CreateContainer(aDatum, kLevel2, kNewReleases, iLocalisation.NewReleases, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, kTrending, iLocalisation.Trending, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, kPlaylists, iLocalisation.PlaylistTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Playlist}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, kPressAwards, iLocalisation.PressAwards, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Artist.ToString(), iLocalisation.ArtistTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Artist}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, kTopAlbums, iLocalisation.TopAlbums, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album}, null)
                                          };
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(l));
                },
                aDatum2 => aDatum2,
                new ITag[] { },
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Reads kLevel2 from the datum again instead of using the caller's value. A null or empty
        /// value throws, a known value starts its fetch, and any other value starts nothing and
        /// leaves the callback uncalled.
        /// </summary>
        private void BrowseGenreLeafs(IMediaDatum aDatum, string genreId, CancellationToken token, Action aCallback)
        {
            string type = iFactory.Support.Search(aDatum, kLevel2);

            if (string.IsNullOrEmpty(type))
            {
                throw new Exception("Unknown genre leaf.");
            }

            if (type == kNewReleases)
            {
                ITag[] albumTag = new[] { iTagManager.Audio.Album };
                CreateSnapshot(
                    () => iQobuzClientFactory.GenreClient.GetNewReleasesByGenre(genreId, token),
                    aItem => iFactory.CreateAlbum(aDatum, aItem),
                    albumTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (type == kTrending)
            {
                ITag[] albumTag = new[] { iTagManager.Audio.Album };
                CreateSnapshot(
                    () => iQobuzClientFactory.GenreClient.GetTrendingByGenre(genreId, token),
                    aItem => iFactory.CreateAlbum(aDatum, aItem),
                    albumTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (type == kPlaylists)
            {
                // Genre playlists watch no favourites, so a favourites change never refetches this
                // list.
                CreateSnapshot(
                    () => iQobuzClientFactory.GenreClient.GetPlaylistsByGenre(genreId, token),
                    aItem => iFactory.CreatePlaylist(aDatum, aItem),
                    new ITag[]{},
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (type == kPressAwards)
            {
                ITag[] albumTag = new[] { iTagManager.Audio.Album };
                CreateSnapshot(
                    () => iQobuzClientFactory.GenreClient.GetPressAwardsByGenre(genreId, token),
                    aItem => iFactory.CreateAlbum(aDatum, aItem),
                    albumTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (type == EDatumType.Artist.ToString())
            {
                ITag[] artistTag = new[] { iTagManager.Audio.Artist };
                CreateSnapshot(
                    () => iQobuzClientFactory.GenreClient.GetArtistsByGenre(genreId, token),
                    aItem => iFactory.CreateArtist(aDatum, aItem),
                    artistTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (type == kTopAlbums)
            {
                ITag[] albumTag = new[] { iTagManager.Audio.Album };
                CreateSnapshot(
                    () => iQobuzClientFactory.GenreClient.GetTopAlbumsByGenre(genreId, token),
                    aItem => iFactory.CreateAlbum(aDatum, aItem),
                    albumTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// level1 is the kLevel1 value that ListMyQobuz stored. Only the three constants it creates
        /// are expected here.
        /// </summary>
        private void BrowseMyQobuz(IMediaDatum aDatum, string level1, string level2, CancellationToken token, Action aCallback)
        {
            switch (level1)
            {
                case kFavourites:
                    BrowseFavourites(aDatum, level2, token, aCallback);
                    break;

                case kPlaylist:
                    BrowseUserPlaylists(aDatum, token, aCallback);
                    break;

                case kPurchased:
                    BrowsePurchased(aDatum, level2, token, aCallback);
                    break;

                default:
                    Do.Assert(false);
                    break;
            }
        }

        /// <summary>
        /// With no level2, the favourite sections are listed. Otherwise the leaf is chosen by the
        /// datum's tags, not by the level2 value.
        /// </summary>
        private void BrowseFavourites(IMediaDatum aDatum, string level2, CancellationToken token, Action aCallback)
        {
            if (level2 == null)
            {
                CreateFavouriteSections(aDatum, token, aCallback);
                return;
            }

            BrowseFavouriteLeafs(aDatum, token, aCallback);
        }

        /// <summary>
        /// Each section carries one Audio tag for its kind, plus Browse.Sortable and
        /// Browse.Favourites. BrowseFavouriteLeafs dispatches on that Audio tag.
        /// </summary>
        private void CreateFavouriteSections(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string artwork = string.Empty;

            CreateSnapshot(
                () =>
                {
                    List<IMediaDatum> l = new List<IMediaDatum>
                                          {
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Album.ToString(), iLocalisation.AlbumTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Artist.ToString(), iLocalisation.ArtistTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Artist, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Playlist.ToString(), iLocalisation.PlaylistTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Playlist, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Track.ToString(), iLocalisation.TrackTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Track, iTagManager.Browse.Sortable, iTagManager.Browse.Favourites}, null)
                                          };
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(l));
                },
                aDatum2 => aDatum2,
                new ITag[] { },
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Checks run in the order artist, album, playlist, track. Each leaf watches only its own
        /// kind, so for example a change to favourite albums refetches the album list but not the
        /// artist list.
        /// </summary>
        private void BrowseFavouriteLeafs(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            if (aDatum.Type.Contains(iTagManager.Audio.Artist))
            {
                ITag[] artistTag = new[] {iTagManager.Audio.Artist};
                CreateSnapshot(
                    () => iQobuzClientFactory.FavouriteClient.GetUserFavouriteArtists(token),
                    aItem => iFactory.CreateArtist(aDatum, aItem),
                    artistTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                ITag[] albumTag = new[] {iTagManager.Audio.Album};
                CreateSnapshot(
                    () => iQobuzClientFactory.FavouriteClient.GetUserFavouriteAlbums(token),
                    aItem => iFactory.CreateAlbum(aDatum, aItem),
                    albumTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Playlist))
            {
                ITag[] playlistTag = new[] {iTagManager.Audio.Playlist};
                CreateSnapshot(
                    () => iQobuzClientFactory.FavouriteClient.GetUserFavouritePlaylists(token),
                    aItem => iFactory.CreatePlaylist(aDatum, aItem),
                    playlistTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Track))
            {
                ITag[] trackTag = new[] {iTagManager.Audio.Track};
                CreateSnapshot(
                    () => iQobuzClientFactory.FavouriteClient.GetUserFavouriteTracks(token),
                    aItem => iFactory.CreateTrack(aDatum, aItem),
                    trackTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Lists the user's own playlists. The first argument is passed as null, and no favourites
        /// are watched.
        /// </summary>
        private void BrowseUserPlaylists(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            CreateSnapshot(
                () => iQobuzClientFactory.PlaylistClient.GetUserPlaylists(null, token),
                aItem => iFactory.CreatePlaylist(aDatum, aItem),
                new ITag[]{},
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Same two-step shape as favourites: a missing level2 lists the album and track sections,
        /// otherwise the datum's tags choose the purchased fetch.
        /// </summary>
        private void BrowsePurchased(IMediaDatum aDatum, string level2, CancellationToken token, Action aCallback)
        {
            if (level2 == null)
            {
                CreatePurchasedSections(aDatum, token, aCallback);
            }
            else
            {
                BrowsePurchasedLeafs(aDatum, token, aCallback);
            }
        }

        private void CreatePurchasedSections(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            string artwork = string.Empty;

            CreateSnapshot(
                () =>
                {
                    List<IMediaDatum> l = new List<IMediaDatum>
                                          {
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Album.ToString(), iLocalisation.AlbumTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Album, iTagManager.Browse.Sortable}, null),
                                              iFactory.CreateContainer(aDatum, kLevel2, EDatumType.Track.ToString(), iLocalisation.TrackTab, artwork, new[] {iTagManager.Container.Title, iTagManager.Audio.Track, iTagManager.Browse.Sortable}, null),
                                          };
                    return Task.FromResult<ISnapshot<IMediaDatum>>(new ListSnapshot<IMediaDatum>(l));
                },
                aDatum2 => aDatum2,
                new ITag[]{},
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// A datum carrying neither Audio.Album nor Audio.Track starts no fetch, and its callback
        /// is never called.
        /// </summary>
        private void BrowsePurchasedLeafs(IMediaDatum aDatum, CancellationToken token, Action aCallback)
        {
            if (aDatum.Type.Contains(iTagManager.Audio.Album))
            {
                ITag[] albumTag = new[] {iTagManager.Audio.Album};
                CreateSnapshot(
                    () => iQobuzClientFactory.PurchaseClient.GetPurchasedAlbums(token),
                    aItem => iFactory.CreateAlbum(aDatum, aItem),
                    albumTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aDatum.Type.Contains(iTagManager.Audio.Track))
            {
                ITag[] trackTag = new[] {iTagManager.Audio.Track};
                CreateSnapshot(
                    () => iQobuzClientFactory.PurchaseClient.GetPurchasedTracks(token),
                    aItem => iFactory.CreateTrack(aDatum, aItem),
                    trackTag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Shared by List for the direct featured roots and by BrowseDiscover. pathKey is one of
        /// the featured constants, for example kMostStreamed for the most-streamed root.
        /// </summary>
        private void CreateFeaturedAlbumsSnapshot(IMediaDatum datum, string pathKey, CancellationToken token, Action aCallback)
        {
            ITag[] albumTag = new[] {iTagManager.Audio.Album};
            CreateSnapshot(
                () => iQobuzClientFactory.AlbumClient.GetFeaturedAlbums(pathKey, token),
                aItem => iFactory.CreateAlbum(datum, aItem),
                albumTag,
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Playlists watch no favourites, unlike the album lists, so favourites changes never
        /// trigger a refetch here.
        /// </summary>
        private void CreateFeaturedPlaylistsSnapshot(IMediaDatum datum, string pathKey, CancellationToken token, Action aCallback)
        {
            CreateSnapshot(
                () => iQobuzClientFactory.PlaylistClient.GetFeaturedPlaylists(pathKey, token),
                aItem => iFactory.CreatePlaylist(datum, aItem),
                new ITag[]{},
                token,
                CreateSnapshotCallback(aCallback));
        }

        /// <summary>
        /// Write-only. The action is invoked on the watchable thread from OnError, with the base
        /// exception.
        /// </summary>
        public Action<Exception> Error
        {
            set { iErrorAction = value; }
        }

        public void Link(ITag aTag, string aValue, Action aCallback)
        {
        }

        /// <summary>
        /// Cancels the previous request before creating a new source linked to the session token. A
        /// callback from the earlier request then sees its own token cancelled and gives up.
        /// </summary>
        private CancellationToken RefreshCancellationToken()
        {
            if (iCancellationTokenSource != null)
            {
                iCancellationTokenSource.Cancel();
            }

            // The link means Dispose or the owner cancelling iCancellationToken also cancels the
            // new token.
            iCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(iCancellationToken);
            return iCancellationTokenSource.Token;
        }

        /// <summary>
        /// Searches Qobuz for aValue in the kind named by aTag. Results are created with no parent
        /// datum, and the tag itself is the only favourites collection watched. A tag outside the
        /// four handled ones starts no search.
        /// </summary>
        public void Match(ITag aTag, string aValue, Action aCallback)
        {
            iWatchableThread.Assert();

            CancellationToken token = RefreshCancellationToken();

            ITag[] tag = new[] { aTag };
            if (aTag.Equals(iTagManager.Audio.Track))
            {
                CreateSnapshot(
                    () => iQobuzClientFactory.TrackClient.SearchTracks(aValue, token),
                    t => iFactory.CreateTrack(null, t),
                    tag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Album))
            {
                CreateSnapshot(
                    () => iQobuzClientFactory.AlbumClient.SearchAlbums(aValue, token),
                    a => iFactory.CreateAlbum(null, a),
                    tag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Audio.Artist))
            {
                CreateSnapshot(
                    () => iQobuzClientFactory.ArtistClient.SearchArtists(aValue, token),
                    a => iFactory.CreateArtist(null, a),
                    tag,
                    token,
                    CreateSnapshotCallback(aCallback));
            }
            else if (aTag.Equals(iTagManager.Playlist.Playlist))
            {
                // Playlist search passes no tags, so playlist results are never refetched on a
                // favourites change.
                CreateSnapshot(
                    () => iQobuzClientFactory.PlaylistClient.SearchPlaylists(aValue, token),
                    p => iFactory.CreatePlaylist(null, p),
                    new ITag[]{},
                    token,
                    CreateSnapshotCallback(aCallback));
            }
        }

        /// <summary>
        /// Wraps the caller's callback so that the delivered snapshot is stored before the caller
        /// runs. The caller can therefore read Snapshot from inside aCallback.
        /// </summary>
        private Action<IWatchableSnapshot<IMediaDatum>> CreateSnapshotCallback(Action aCallback) { return aSnapshot =>
        {
            iWatchableThread.Assert();
            iSnapshot = aSnapshot;
            aCallback();
        };}

        /// <summary>
        /// Runs on the watchable thread and is skipped if the session has been disposed or the
        /// request cancelled by then. It replaces the favourites subscription with one for this
        /// request and then starts the first fetch.
        /// </summary>
        private void CreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, IEnumerable<ITag> favouritesToWatch, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback)
        {
            iWatchableThread.Schedule(
            () => iDisposeHandler.WhenNotDisposed(
                () =>
                {
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        // Disposing the previous subscription first stops favourites changes from
                        // refetching a listing that has been replaced.
                        if (iFavouritesWatcher != null)
                        {
                            iFavouritesWatcher.Dispose();
                            iFavouritesWatcher = null;
                        }

                        foreach (ITag tag in favouritesToWatch)
                        {
                            // Signal is called once for each watched tag, before subscribing to
                            // changes.
                            iFavouritesManager.Signal(tag);
                        }

                        // Refetches when any changed collection is one of favouritesToWatch. With
                        // an empty tag list the filter never passes, so no refetch ever happens.
                        iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange.Where(
                            updatedCollections => updatedCollections.Any(x => favouritesToWatch.Contains(x))).Subscribe(
                                _ => DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, true));

                        // The first fetch and every favourites-triggered refetch pass true, so
                        // each of those snapshots may itself trigger one further refetch.
                        DoCreateSnapshot(aSnapshotFn, aFactoryFn, aCancellationToken, aCallback, true);
                    }
                }
            ));
            
        }

        /// <summary>
        /// Starts the fetch and attaches two continuations. The first runs only on success and
        /// delivers a WatchableSnapshot on the watchable thread. The second runs only when the
        /// fetch does not complete successfully and reports a fault through OnError.
        /// </summary>
        private void DoCreateSnapshot<T>(Func<Task<ISnapshot<T>>> aSnapshotFn, Func<T, IMediaDatum> aFactoryFn, CancellationToken aCancellationToken, Action<IWatchableSnapshot<IMediaDatum>> aCallback, bool aRetryOnChanged)
        {
            Task<ISnapshot<T>> task = aSnapshotFn();
            task.ContinueWith(aTask => iWatchableThread.Schedule(() =>
            {
                // Checked again on the watchable thread, because the request may have been
                // replaced between the fetch finishing and this scheduled work running.
                if (aCancellationToken.IsCancellationRequested)
                {
                    return;
                }
                
                // A null result is silently dropped: the callback is not called and Snapshot keeps
                // its previous value.
                if (aTask.Result != null)
                {
                    aCallback(new WatchableSnapshot<T>(iWatchableThread, aTask.Result, aFactoryFn, OnError,
                                                          () =>
                                                          {
                                                              // The action passed last to WatchableSnapshot
                                                              // refetches only when aRetryOnChanged is true. The
                                                              // refetch passes false, so after the first snapshot
                                                              // asks for a refetch, the next one's action does
                                                              // nothing.
                                                              if (aRetryOnChanged)
                                                              {
                                                                  iWatchableThread.Schedule(
                                                                      () =>
                                                                      {
                                                                          if (!aCancellationToken.IsCancellationRequested)
                                                                          {
                                                                              DoCreateSnapshot(aSnapshotFn,
                                                                                               aFactoryFn,
                                                                                               aCancellationToken,
                                                                                               aCallback,
                                                                                               false);
                                                                          }
                                                                      });
                                                              }
                                                          }));
                }

            }), aCancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            // NotOnRanToCompletion means this runs for faulted and for cancelled fetches. A
            // cancelled fetch is not faulted, so it reports nothing.
            task.ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    AggregateException ae = t.Exception;
                    // A fault that arrives after the request was replaced or the session disposed
                    // is ignored, so errors from an old request never reach the Error action.
                    if (!aCancellationToken.IsCancellationRequested)
                    {
                        OnError(ae.InnerException);
                    }
                }
            }, TaskContinuationOptions.NotOnRanToCompletion);
        }

        public void Search(string aValue, Action aAction)
        {
        }

        public IWatchableSnapshot<IMediaDatum> Snapshot
        {
            get
            {
                // Taking the dispose handler's lock stops this read from overlapping with Dispose.
                using (iDisposeHandler.Lock())
                {
                    return iSnapshot;
                }
            }
            
        }

        /// <summary>
        /// Can be called from any thread, such as the fault continuation or WatchableSnapshot. It
        /// moves the report onto the watchable thread, drops it after Dispose, and unwraps the
        /// exception with GetBaseException.
        /// </summary>
        private void OnError(Exception aException)
        {
            iWatchableThread.Schedule(()=>
            iDisposeHandler.WhenNotDisposed(
                () =>
                {
                    if (iErrorAction != null)
                    {
                        iErrorAction(aException.GetBaseException());
                    }
                }
            ));
        }

        /// <summary>
        /// Must be called on the watchable thread. The dispose handler is disposed first so that
        /// any work already scheduled through WhenNotDisposed is skipped.
        /// </summary>
        public void Dispose()
        {
            iWatchableThread.Assert();

            iDisposeHandler.Dispose();

            if (iCancellationTokenSource != null)
            {
                // Cancelling here makes any fetch still in flight drop its result and its errors.
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource = null;
            }

            if (iFavouritesWatcher != null)
            {
                // Ends favourites-triggered refetches for the last listing.
                iFavouritesWatcher.Dispose();
                iFavouritesWatcher = null;
            }
        }
    }
}
