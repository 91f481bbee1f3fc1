/*
 * Lists, searches, creates and deletes playlists, and adds or removes their tracks. Listing and
 * search methods give GetSnapshot a request builder and a selector for the response's Playlists or
 * Tracks page. Mutating methods check their input with Do.Assert, call CheckAuthentication, build
 * a GET request inline and await ExecuteRequest. They return either the deserialized Playlist or
 * the response's WasSuccess flag. The featured and by-genre listings share one response type and
 * differ only in the requestFactory call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Qobuz.Client
{
    public class QobuzPlaylistClient : QobuzClient
    {
        public QobuzPlaylistClient(QobuzSession aQobuzSession) : base(aQobuzSession)
        {
        }

        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(ISnapshot<IPlaylist> existingSnapshot,
                                                            CancellationToken cancellationToken)
        {
            CheckAuthentication();
            return GetSnapshot<UserPlaylistsResponse, Playlist, IPlaylist>(
                requestFactory.GetUserPlaylists,
                response => response.Playlists,
                cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetPlaylistTracks(string playlistId,
                                                       CancellationToken cancellationToken)
        {
            // The lambda captures playlistId so that GetSnapshot can build the request itself.
            return GetSnapshot<PlaylistTracklistResponse, Track, ITrack>(
                () => requestFactory.GetPlaylistTracks(playlistId),
                response => response.Tracks,
                cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> SearchPlaylists(string query,
                                                         CancellationToken cancellationToken)
        {
            // Shares catalog/search with artist search; type=playlists and the Playlists selector
            // pick this result set.
            return GetSnapshot<SearchResult, Playlist, IPlaylist>(
                () => RestRequest.Get()
                    .WithUrl("catalog/search")
                    .AddQueryString("query", query)
                    .AddQueryString("type", "playlists"), aSearchResult => aSearchResult.Playlists, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetFeaturedPlaylists(string slug, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedPlaylistsResponse, Playlist, IPlaylist>(() => requestFactory.GetFeaturedPlaylists(slug), response => response.Playlists, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetPlaylistsByGenre(string featuredSlug, string genreId, CancellationToken cancellationToken)
        {
            return GetSnapshot<FeaturedPlaylistsResponse, Playlist, IPlaylist>(() => requestFactory.GetFeaturedPlaylistsByGenre(featuredSlug, genreId), response => response.Playlists, cancellationToken);
        }

        public async Task<IPlaylist> CreatePlaylist(string name, CancellationToken cancellationToken)
        {
            // Checked before authentication, so an empty name is reported ahead of the login
            // check.
            Do.Assert(!string.IsNullOrEmpty(name), "Empty playlist name");
            CheckAuthentication();

            // Every playlist created here is sent with is_public set to 1.
            var request = RestRequest.Get()
                .WithUrl("playlist/create")
                .AddQueryString("name", name)
                .AddQueryString("is_public", "1");

            // ConfigureAwait(false) lets the rest of the method resume without returning to the
            // caller's synchronization context.
            var response = await ExecuteRequest<Playlist>(request, cancellationToken).ConfigureAwait(false);

            return (response.Data);
        }

        public Task<bool> DeletePlaylist(IPlaylist playlist, CancellationToken cancellationToken)
        {
            // A null playlist becomes a null id, which then meets the non-empty assertion in the
            // string overload.
            return DeletePlaylist(playlist == null ? null : playlist.Id, cancellationToken);
        }

        public async Task<bool> DeletePlaylist(string playlistId, CancellationToken cancellationToken)
        {
            Do.Assert(!string.IsNullOrEmpty(playlistId), "No playlist id given");
            CheckAuthentication();

            var request = RestRequest.Get()
                .WithUrl("playlist/delete")
                .AddQueryString("playlist_id", playlistId);

            // Only the response's WasSuccess flag is returned; its body is not read.
            var response = await ExecuteRequest(request, cancellationToken).ConfigureAwait(false);

            return (response.WasSuccess);
        }

        public async Task<bool> AddTracksToPlaylist(uint playlistId, IReadOnlyList<string> trackIds, CancellationToken cancellationToken)
        {
            // Null and empty lists are asserted against before the Count and index reads below
            // rely on them.
            Do.Assert(trackIds != null && trackIds.Count > 0, "No tracks to add.");
            CheckAuthentication();

            // A single id is sent as is; several ids are joined with commas, so ["12", "34"]
            // becomes "12,34".
            var formattedTrackIds = (trackIds.Count == 1) ? trackIds[0] : string.Join(",", trackIds);

            var request = RestRequest.Get()
                .WithUrl("playlist/addTracks")
                .AddQueryString("playlist_id", playlistId)
                .AddQueryString("track_ids", formattedTrackIds);

            var response = await ExecuteRequest(request, cancellationToken).ConfigureAwait(false);

            return (response.WasSuccess);
        }

        public async Task<bool> RemoveTracksFromPlaylist(uint playlistId,
                                                          IReadOnlyList<string> trackIds,
                                                          CancellationToken cancellationToken)
        {
            Do.Assert(trackIds != null && trackIds.Count > 0, "No tracks to add");
            CheckAuthentication();

            var formattedTrackIds = (trackIds.Count == 1) ? trackIds[0] : string.Join(",", trackIds);

            // Removal sends the ids under playlist_track_ids, whereas AddTracksToPlaylist uses
            // track_ids.
            var request = RestRequest.Get()
                .WithUrl("playlist/deleteTracks")
                .AddQueryString("playlist_id", playlistId)
                .AddQueryString("playlist_track_ids", formattedTrackIds);

            var response = await ExecuteRequest(request, cancellationToken).ConfigureAwait(false);

            return (response.WasSuccess);
        }
    }
}
