/*
 * Tracks which albums, artists, tracks and playlists the signed-in Tidal account has favourited
 * and answers whether a media item can be, or already is, a favourite. The constructor builds one
 * collection per kind, wires each collection's Refresh back to this manager's RefreshFavourites,
 * registers all four and requests a forced refresh. DoRefreshFavourites downloads the account's
 * favourites in one call and hands each kind's ids to its collection, recording the tags of those
 * that changed. Items are matched by a tag and an id string taken from either the browse tree or a
 * track URI, so those ids must equal the strings held in the collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System.Threading;
using System.Reactive.Subjects;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// Tidal implementation of a favourites manager.
    /// Will fetch the favourites on the Tidal service and expose them locally.
    /// Additionally will allow adding/removing favourites from the service.
    /// </summary>
    public class TidalFavouritesManager : FavouritesManagerBase, IFavouritesManager, IDisposable
    {
        private static readonly TimeSpan kDefaultTimeout = TimeSpan.FromMinutes(3);

        private readonly ILog log;
        private readonly TidalClient client;
        private readonly TidalUriHelper uriHelper;
        private readonly IBrowseTreeSupport browseTreeSupport;

        private readonly IFavouritesCollection albumFavourites;
        private readonly IFavouritesCollection artistFavourites;
        private readonly IFavouritesCollection trackFavourites;
        private readonly IFavouritesCollection playlistFavourites;

        private readonly CancellationTokenSource cancellationTokenSource;

        public TidalFavouritesManager(
            ILog log,
            TidalClient client,
            IBrowseTreeSupport browseTreeSupport,
            CancellationTokenSource cancellationTokenSource)
            : base(kDefaultTimeout)
        {
            this.log = log;
            this.client = client;
            this.browseTreeSupport = browseTreeSupport;
            this.cancellationTokenSource = cancellationTokenSource;

            // Uses the same tagManager as GetTypeFromDatum, so the tags it reads match the ones
            // used to look up collections.
            this.uriHelper = new TidalUriHelper(tagManager);

            // Every collection's Refresh calls back into this manager, whose DoRefreshFavourites
            // updates all four kinds together rather than only the one asked.
            this.albumFavourites = new AlbumFavourites(client, (forceRefresh) => RefreshFavourites(forceRefresh));
            this.artistFavourites = new ArtistFavourites(client, (forceRefresh) => RefreshFavourites(forceRefresh));
            this.trackFavourites = new TrackFavourites(client, (forceRefresh) => RefreshFavourites(forceRefresh));
            this.playlistFavourites = new PlaylistFavourites(client, (forceRefresh) => RefreshFavourites(forceRefresh));

            RegisterFavourites(albumFavourites);
            RegisterFavourites(artistFavourites);
            RegisterFavourites(trackFavourites);
            RegisterFavourites(playlistFavourites);

            // Requested only after all four collections are registered, so any kind the first
            // fetch reports as changed already has a registered collection.
            RefreshFavourites(forcedRefresh: true);
        }

        public override bool CanFavourite(IMediaDatum datum)
        {
            // A datum qualifies if the browse tree recognises it or its Uri is a Tidal track link,
            // and its type must also resolve to a registered collection; a browse-tree item of a
            // kind outside the four switch cases is rejected unless it also carries a track URI.
            var validDatum = browseTreeSupport.Supports(datum) || uriHelper.IsTrack(datum);

            var datumType = GetTypeFromDatum(datum);

            return validDatum == true && datumType != null && collections.ContainsKey(datumType);
        }

        /// <summary>
        /// The resolved type is used as a key into collections with no check, so this expects a
        /// datum for which CanFavourite returned true; the id is compared as a string against the
        /// ids from the latest refresh.
        /// </summary>
        public override bool IsFavourited(IMediaDatum datum)
        {
            var datumType = GetTypeFromDatum(datum);
            var datumId = GetIdFromDatum(datum);

            var collection = collections[datumType];

            return collection.FavouriteIds.Contains(datumId);
        }

        protected override string GetIdFromDatum(IMediaDatum datum)
        {
            // The browse-tree key wins; the URI is read only when the browse tree does not support
            // the datum.
            if (browseTreeSupport.Supports(datum))
            {
                return browseTreeSupport.GetKeyId(datum);
            }
            else if(uriHelper.IsTrack(datum))
            {
                // The numeric track id is turned back into a string so it can equal the ToString
                // ids that DoRefreshFavourites stores.
                return uriHelper.GetTrackId(datum).ToString();
            }

            return null;
        }

        protected override ITag GetTypeFromDatum(IMediaDatum datum)
        {
            if (browseTreeSupport.Supports(datum))
            {
                // Only these four datum types map to a tag; any other value leaves the switch and
                // falls through to the track-URI check below.
                switch (browseTreeSupport.GetDatumType(datum))
                {
                    case EDatumType.Album:
                        return tagManager.Audio.Album;
                    case EDatumType.Artist:
                        return tagManager.Audio.Artist;
                    case EDatumType.Track:
                        return tagManager.Audio.Track;
                    case EDatumType.Playlist:
                        return tagManager.Playlist.Playlist;
                }
            }
            
            if(uriHelper.IsTrack(datum))
            {
                return tagManager.Audio.Track;
            }

            // A null result marks the datum as unsupported, which makes CanFavourite return false.
            return null;
        }

        protected override Task DoRefreshFavourites(List<ITag> updatedCollections)
        {
            // When not authenticated, the else branch empties all four collections instead of
            // fetching.
            if(client.IsAuthenticated == true)
            {
                // The continuation is registered with the manager's token: if that token is
                // cancelled before the fetch finishes, the continuation does not run and the
                // returned task ends cancelled. updatedCollections is filled inside the
                // continuation, so it is only complete once the returned task has finished.
                return client.GetUserFavourites(cancellationTokenSource.Token)
                                .ContinueWith(t =>
                {
                    if (t.IsCanceled)
                    {
                        // Do nothing it was deliberately canceled
                    }
                    else if (t.IsFaulted)
                    {
                        // On failure every collection keeps its previous ids and nothing is added
                        // to updatedCollections.
                        log.With(nameof(TidalFavouritesManager), nameof(RefreshFavourites)).Write("Failed to refresh user favourites", t.Exception.GetBaseException());
                    }
                    else
                    {
                        var favourites = t.Result;

                        // Numeric ids become strings, for example 101 and 202 become "101" and
                        // "202", so they compare with what GetIdFromDatum returns; a null list
                        // counts as no favourites and clears that collection.
                        var favouriteAlbumIds = favourites.Albums == null ? new string[0] :
                                                favourites.Albums.Select(i => i.ToString()).ToArray();

                        if (albumFavourites.UpdateFavourites(favouriteAlbumIds) == true)
                        {
                            updatedCollections.Add(albumFavourites.Type);
                        }

                        var favouriteArtistIds = favourites.Artists == null ? new string[0] :
                                                 favourites.Artists.Select(i => i.ToString()).ToArray();

                        if (artistFavourites.UpdateFavourites(favouriteArtistIds) == true)
                        {
                            updatedCollections.Add(artistFavourites.Type);
                        }

                        var favouriteTrackIds = favourites.Tracks == null ? new string[0] :
                                                favourites.Tracks.Select(i => i.ToString()).ToArray();

                        if (trackFavourites.UpdateFavourites(favouriteTrackIds) == true)
                        {
                            updatedCollections.Add(trackFavourites.Type);
                        }

                        // Playlist ids already arrive as strings and are stored without
                        // conversion; null is again treated as empty.
                        var favouritePlaylists = favourites.Playlists ?? new string[0];

                        if (playlistFavourites.UpdateFavourites(favouritePlaylists) == true)
                        {
                            updatedCollections.Add(playlistFavourites.Type);
                        }

                        // Logged once all four collections are updated, whether or not any of them
                        // changed.
                        log.With(nameof(TidalFavouritesManager), nameof(RefreshFavourites)).Write("Successfully updated Tidal favourites");
                    }
                }, cancellationTokenSource.Token);
            }
            else
            {
                // Clearing reports a change only for collections that still held ids, so a second
                // signed-out refresh adds nothing to updatedCollections.
                if (albumFavourites.UpdateFavourites(new string[0]) == true)
                {
                    updatedCollections.Add(albumFavourites.Type);
                }

                if (artistFavourites.UpdateFavourites(new string[0]) == true)
                {
                    updatedCollections.Add(artistFavourites.Type);
                }

                if (trackFavourites.UpdateFavourites(new string[0]) == true)
                {
                    updatedCollections.Add(trackFavourites.Type);
                }

                if (playlistFavourites.UpdateFavourites(new string[0]) == true)
                {
                    updatedCollections.Add(playlistFavourites.Type);
                }

                // No request was made, so a completed task is returned.
                return Task.FromResult(true);
            }
        }
    }
}
