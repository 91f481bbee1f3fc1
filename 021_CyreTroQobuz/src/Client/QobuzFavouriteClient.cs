/*
 * Reads and edits the signed-in user's favourite albums, artists, tracks and playlists. List
 * methods call CheckAuthentication, then call GetSnapshot with a requestFactory method and a
 * selector for the response's page. Add and remove methods build a POST inline, run it through
 * ExecuteRequest and reduce the response to its WasSuccess flag. Albums, artists and tracks share
 * favorite/create and favorite/delete and differ only in the query key, while playlists use
 * playlist/subscribe and playlist/unsubscribe. GetUserFavourites instead reduces a single response
 * to arrays of ids.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Qobuz.Client
{
    public class QobuzFavouriteClient : QobuzClient
    {
        public QobuzFavouriteClient(QobuzSession aQobuzSession) : base(aQobuzSession)
        {
        }

        /// <summary>
        /// Reads the favourites response as a SearchResult and keeps only the ids. The continuation
        /// runs only when the request completes successfully; if the request faults or is
        /// cancelled, or the token fires first, the returned task ends Canceled and does not carry
        /// the exception.
        /// </summary>
        public Task<IFavouritesSummary> GetUserFavourites(CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                .WithUrl("favorite/getUserFavorites");
            return ExecuteRequest<SearchResult>(request, cancellationToken).ContinueWith<IFavouritesSummary>(t =>
                {
                    // All three sections and their Items lists must be present, because the
                    // projections dereference them without checks. For example, two favourite
                    // albums with ids a and b plus empty artist and track lists give a summary
                    // with arrays [a, b], [] and [].
                    var items = t.Result.Data;
                    var albumIds = items.Albums.Items.Select(s => s.Id);
                    var artistIds = items.Artists.Items.Select(s => s.Id);
                    var trackIds = items.Tracks.Items.Select(s => s.Id);
                    // ToArray runs the deferred Select projections here, so the summary holds
                    // fixed arrays rather than queries over the response.
                    return new FavouritesSummary(albumIds.ToArray(), 
                                                artistIds.ToArray(), 
                                                trackIds.ToArray());
                }, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken cancellationToken)
        {
            // Runs before the snapshot is requested, so the authentication check comes before any
            // request is built.
            CheckAuthentication();

            // The request method is passed as a method group, so GetSnapshot receives a way to
            // build the request rather than a request already built; the other favourite lists
            // work the same way.
            return GetSnapshot<FavouriteAlbumsResponse, Album, IAlbum>(
                requestFactory.GetFavouriteAlbums,
                response => response.Albums,
                cancellationToken);
        }

        public Task<bool> AddUserFavouriteAlbum(string albumId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("favorite/create")
                .AddQueryString("album_ids", albumId);

            // Projects the response to WasSuccess; because of OnlyOnRanToCompletion, a failed or
            // cancelled request leaves this task Canceled instead of returning false.
            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouriteAlbum(string albumId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("favorite/delete")
                .AddQueryString("album_ids", albumId);

            // Mirrors AddUserFavouriteAlbum against favorite/delete, with the same album_ids key.
            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken cancellationToken)
        {
            CheckAuthentication();

            return GetSnapshot<FavouriteArtistsResponse, Artist, IArtist>(
                requestFactory.GetFavouriteArtists,
                response => response.Artists,
                cancellationToken);
        }

        public Task<bool> AddUserFavouriteArtist(string artistId, CancellationToken cancellationToken)
        {
            // Same endpoint as AddUserFavouriteAlbum; only the artist_ids key changes what gets
            // favourited.
            var request = RestRequest.Post()
                .WithUrl("favorite/create")
                .AddQueryString("artist_ids", artistId);

            return
                ExecuteRequest(request, cancellationToken)
                    .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouriteArtist(string artistId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("favorite/delete")
                .AddQueryString("artist_ids", artistId);

            return
                ExecuteRequest(request, cancellationToken)
                    .ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken cancellationToken)
        {
            CheckAuthentication();

            return GetSnapshot<FavouriteTracksResponse, Track, ITrack>(
                requestFactory.GetFavouriteTracks,
                response => response.Tracks,
                cancellationToken);
        }

        public Task<bool> AddUserFavouriteTrack(string trackId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("favorite/create")
                .AddQueryString("track_ids", trackId);

            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouriteTrack(string trackId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("favorite/delete")
                .AddQueryString("track_ids", trackId);

            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken cancellationToken)
        {
            CheckAuthentication();

            return GetSnapshot<FavouritePlaylistsResponse, Playlist, IPlaylist>(
                requestFactory.GetFavouritePlaylists,
                response => response.Playlists,
                cancellationToken);
        }

        public Task<bool> AddUserFavouritePlaylist(string playlistId, CancellationToken cancellationToken)
        {
            // Playlists are favourited through a subscription endpoint keyed by playlist_id, not
            // through favorite/create.
            var request = RestRequest.Post()
                .WithUrl("playlist/subscribe")
                .AddQueryString("playlist_id", playlistId);

            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<bool> DeleteUserFavouritePlaylist(string playlistId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Post()
                .WithUrl("playlist/unsubscribe")
                .AddQueryString("playlist_id", playlistId);

            return ExecuteRequest(request, cancellationToken).ContinueWith(t => t.Result.WasSuccess, cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }
    }
}
