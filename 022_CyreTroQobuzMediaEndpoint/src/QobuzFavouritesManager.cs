/*
 * Tracks which albums, artists, playlists and tracks the signed-in user has favourited, so callers
 * can ask whether an item can be favourited and whether it already is. The manager owns four
 * collections. Each is given a callback that fetches that type's ids from QobuzFavouriteClient and
 * diffs them into the collection, and changes are forwarded to the manager's OnFavouritesChanged.
 * An item is identified through the browse tree support, or, for track URIs, by QobuzUriHelper
 * reading the trackId. When the client is not authenticated, every collection is emptied instead
 * of fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Os.App.Support.Types;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    internal class QobuzUriHelper
    {
        private readonly ITagManager iTagManager;

        public QobuzUriHelper(ITagManager aTagManager)
        {
            iTagManager = aTagManager;
        }

        public bool IsTrack(IMediaDatum aMediaDatum)
        {
            // The tag is checked for null first, so an item without a Uri tag counts as "not a
            // track" instead of throwing.
            return aMediaDatum[iTagManager.Audio.Uri] != null && aMediaDatum[iTagManager.Audio.Uri].Value.StartsWith("qobuz://track?");
        }

        public string GetTrackId(IMediaDatum aMediaDatum)
        {
            // Callers must check IsTrack first. The substring below assumes the prefix is present.
            Do.Assert(IsTrack(aMediaDatum));

            var trackUri = aMediaDatum[iTagManager.Audio.Uri].Value;

            return Lri.ParseQuery(trackUri.Substring("qobuz://track?".Length))["trackId"];
        }
    }

    public class QobuzFavouritesManager
        : FavouritesManagerBase, IFavouritesManager
    {
        private static readonly TimeSpan kDefaultTimeout = TimeSpan.FromMinutes(3);

        private readonly ILog log;

        private readonly QobuzFavouriteClient client;
        private readonly QobuzUriHelper uriHelper;
        private readonly IBrowseTreeSupport browseTreeSupport;
        private readonly QobuzFavouritesCollection albumFavourites;
        private readonly QobuzFavouritesCollection artistFavourites;
        private readonly QobuzFavouritesCollection playlistFavourites;
        private readonly QobuzFavouritesCollection trackFavourites;

        /// <summary>
        /// This token source is supplied by the caller and is shared by every refresh fetch. This
        /// class neither cancels nor disposes it.
        /// </summary>
        private readonly CancellationTokenSource cancellationTokenSource;

        public QobuzFavouritesManager(
            ILog log,
            QobuzFavouriteClient client,
            IBrowseTreeSupport browseTreeSupport,
            CancellationTokenSource cancellationTokenSource)
            : base(kDefaultTimeout)
        {
            this.log = log;
            this.client = client;
            this.browseTreeSupport = browseTreeSupport;
            this.cancellationTokenSource = cancellationTokenSource;
            uriHelper = new QobuzUriHelper(tagManager);

            // Each callback discards the forced flag, so a collection-level Refresh always fetches
            // again.
            albumFavourites = new AlbumFavourites(client, _ => RefreshAlbumFavourites());
            artistFavourites = new ArtistFavourites(client, _ => RefreshArtistFavourites());
            playlistFavourites = new PlaylistFavourites(client, _ => RefreshPlaylistFavourites());
            trackFavourites = new TrackFavourites(client, _ => RefreshTrackFavourites());

            // The subscriptions and registrations come before the first refresh, so any change
            // that refresh finds already reaches the manager and its lookups.
            albumFavourites.OnFavouritesChanged += OnFavouriteCollectionChanged;
            artistFavourites.OnFavouritesChanged += OnFavouriteCollectionChanged;
            playlistFavourites.OnFavouritesChanged += OnFavouriteCollectionChanged;
            trackFavourites.OnFavouritesChanged += OnFavouriteCollectionChanged;

            // CanFavourite and IsFavourited look up collections by type tag, and registering each
            // collection here is what they rely on.
            RegisterFavourites(albumFavourites);
            RegisterFavourites(artistFavourites);
            RegisterFavourites(playlistFavourites);
            RegisterFavourites(trackFavourites);

            RefreshFavourites(true);
        }

        /// <summary>
        /// An item qualifies only if it passes the autoplay-playlist check, its type resolves, and
        /// a collection exists for that type. An autoplay playlist, for example, gives false.
        /// </summary>
        public override bool CanFavourite(IMediaDatum datum)
        {
            var supportsFavouriting = SupportsFavouriting(datum);
            var type = GetTypeFromDatum(datum);

            return supportsFavouriting && type != null
                && collections.ContainsKey(type);
        }

        /// <summary>
        /// Callers should check CanFavourite first. Here the type is used directly as the lookup
        /// key, without the null and membership checks that CanFavourite makes.
        /// </summary>
        public override bool IsFavourited(IMediaDatum datum)
        {
            var type = GetTypeFromDatum(datum);
            var id = GetIdFromDatum(datum);

            var collection = collections[type];
            return collection.FavouriteIds.Contains(id);
        }

        /// <summary>
        /// Items the browse tree supports are keyed by its id. The track-URI parsing is reached
        /// only for items it does not support.
        /// </summary>
        protected override string GetIdFromDatum(IMediaDatum datum)
        {
            if (browseTreeSupport.Supports(datum))
            {
                return browseTreeSupport.GetKeyId(datum);
            }
            if (uriHelper.IsTrack(datum))
            {
                return uriHelper.GetTrackId(datum);
            }
            return null;
        }

        /// <summary>
        /// A browse-tree item whose type is none of the four cases falls through to the track-URI
        /// check rather than returning null at once.
        /// </summary>
        protected override ITag GetTypeFromDatum(IMediaDatum datum)
        {
            if (browseTreeSupport.Supports(datum))
            {
                var type = browseTreeSupport.GetDatumType(datum);

                switch (type)
                {
                case EDatumType.Album:
                    return tagManager.Audio.Album;
                case EDatumType.Artist:
                    return tagManager.Audio.Artist;
                case EDatumType.Playlist:
                    return tagManager.Audio.Playlist;
                case EDatumType.Track:
                    return tagManager.Audio.Track;
                }
            }
            if (uriHelper.IsTrack(datum))
            {
                return tagManager.Audio.Track;
            }
            return null;
        }

        /// <summary>
        /// Track URIs always qualify. Any other item is allowed unless its PlaylistType tag equals
        /// the Autoplay name, and an item without that tag gives null, which differs from that
        /// name, so it is allowed.
        /// </summary>
        private bool SupportsFavouriting(IMediaDatum datum)
        {
            return uriHelper.IsTrack(datum)
                || datum[tagManager.Playlist.PlaylistType]?.Value != PlaylistType.Autoplay.ToString();
        }

        /// <summary>
        /// The four refresh helpers share one shape. They fetch a snapshot, read it in chunks of
        /// 50, keep each entry's Id and diff the ids into the collection. A client error makes the
        /// returned task fault. When signed out, the list is emptied instead, which returns true
        /// only if it held ids before.
        /// </summary>
        private async Task<bool> RefreshAlbumFavourites()
        {
            if (client.IsAuthenticated)
            {
                var token = cancellationTokenSource.Token;

                var albumSnapshot = await client.GetUserFavouriteAlbums(token);
                var snapshotContents = await albumSnapshot.ReadChunked(50, token);
                var albumIds = snapshotContents.Select(x => x.Id).ToList();

                return albumFavourites.UpdateFavourites(albumIds);
            }
            return albumFavourites.UpdateFavourites(new string[] { });
        }

        private async Task<bool> RefreshArtistFavourites()
        {
            if (client.IsAuthenticated)
            {
                var token = cancellationTokenSource.Token;

                var artistSnapshot = await client.GetUserFavouriteArtists(token);
                var snapshotContents = await artistSnapshot.ReadChunked(50, token);
                var artistIds = snapshotContents.Select(x => x.Id).ToList();

                return artistFavourites.UpdateFavourites(artistIds);
            }
            return artistFavourites.UpdateFavourites(new string[] { });
        }

        private async Task<bool> RefreshPlaylistFavourites()
        {
            if (client.IsAuthenticated)
            {
                var token = cancellationTokenSource.Token;

                var playlistSnapshot = await client.GetUserFavouritePlaylists(token);
                var snapshotContents = await playlistSnapshot.ReadChunked(50, token);
                var playlistIds = snapshotContents.Select(x => x.Id).ToList();

                return playlistFavourites.UpdateFavourites(playlistIds);
            }
            return playlistFavourites.UpdateFavourites(new string[] { });
        }

        private async Task<bool> RefreshTrackFavourites()
        {
            if (client.IsAuthenticated)
            {
                var token = cancellationTokenSource.Token;

                var trackSnapshot = await client.GetUserFavouriteTracks(token);
                var snapshotContents = await trackSnapshot.ReadChunked(50, token);
                var trackIds = snapshotContents.Select(x => x.Id).ToList();

                return trackFavourites.UpdateFavourites(trackIds);
            }
            return trackFavourites.UpdateFavourites(new string[] { });
        }

        /// <summary>
        /// All four fetches start before any is awaited, so they run at the same time. The list
        /// passed in by the caller collects the tags of the collections that changed.
        /// </summary>
        protected override Task DoRefreshFavourites(List<ITag> updatedCollections)
        {
            if (client.IsAuthenticated)
            {
                var albumUpdate = RefreshAlbumFavourites();
                var artistUpdate = RefreshArtistFavourites();
                var playlistUpdate = RefreshPlaylistFavourites();
                var trackUpdate = RefreshTrackFavourites();

                // Tying the continuation to the shared token means that if the token is cancelled
                // first, the continuation is skipped and no change is reported.
                return Task.WhenAll(trackUpdate, albumUpdate, artistUpdate, playlistUpdate).ContinueWith(t =>
                {
                    // WhenAll is cancelled only when some fetch was cancelled and none faulted. In
                    // that case even collections that did update are not reported.
                    if (t.IsCanceled)
                    {
                        return;
                    }
                    // A fault is logged; only refreshes that ran to completion are read below, so
                    // their changes are still raised.
                    if (t.IsFaulted)
                    {
                        log.With(nameof(QobuzFavouritesManager), nameof(RefreshFavourites)).Write("Failed to refresh user favourite albums", t.Exception.GetBaseException());
                    }
                    // For example, if the track fetch faults and the album fetch returns true,
                    // only the album tag is added.
                    var trackUpdated = trackUpdate.Status == TaskStatus.RanToCompletion && trackUpdate.Result;
                    var albumUpdated = albumUpdate.Status == TaskStatus.RanToCompletion && albumUpdate.Result;
                    var artistUpdated = artistUpdate.Status == TaskStatus.RanToCompletion && artistUpdate.Result;
                    var playlistUpdated = playlistUpdate.Status == TaskStatus.RanToCompletion && playlistUpdate.Result;

                    if (trackUpdated)
                    {
                        updatedCollections.Add(trackFavourites.Type);
                    }
                    if (albumUpdated)
                    {
                        updatedCollections.Add(albumFavourites.Type);
                    }
                    if (artistUpdated)
                    {
                        updatedCollections.Add(artistFavourites.Type);
                    }
                    if (playlistUpdated)
                    {
                        updatedCollections.Add(playlistFavourites.Type);
                    }
                    // The event is raised only if at least one collection changed, and it carries
                    // every changed tag at once.
                    if (updatedCollections.Any())
                    {
                        OnFavouritesChanged(updatedCollections);
                    }
                }, cancellationTokenSource.Token);
            }
            else
            {
                // When signed out, the collections are emptied at once. Unlike the branch above,
                // no change event is raised here, and the filled list is left for the caller.
                if (albumFavourites.UpdateFavourites(new string[0]))
                {
                    updatedCollections.Add(albumFavourites.Type);
                }
                if (artistFavourites.UpdateFavourites(new string[0]))
                {
                    updatedCollections.Add(artistFavourites.Type);
                }
                if (playlistFavourites.UpdateFavourites(new string[0]))
                {
                    updatedCollections.Add(playlistFavourites.Type);
                }
                if (trackFavourites.UpdateFavourites(new string[0]))
                {
                    updatedCollections.Add(trackFavourites.Type);
                }
                // The result is a task that has already completed. Its bool value carries no
                // meaning beyond completion.
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Passes on a single-type change raised when one collection refreshes on its own.
        /// </summary>
        private void OnFavouriteCollectionChanged(ITag type)
        {
            OnFavouritesChanged(type);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Unsubscribing keeps the collections from calling back into this manager once it
                // has been disposed.
                albumFavourites.OnFavouritesChanged -= OnFavouriteCollectionChanged;
                artistFavourites.OnFavouritesChanged -= OnFavouriteCollectionChanged;
                playlistFavourites.OnFavouritesChanged -= OnFavouriteCollectionChanged;
                trackFavourites.OnFavouritesChanged -= OnFavouriteCollectionChanged;
            }
            base.Dispose(disposing);
        }
    }
}
