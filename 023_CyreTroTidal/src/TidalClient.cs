/*
 * Wraps an authenticated REST session with typed calls for browsing, searching, reading and
 * editing a music catalogue, playlists and per-user favourites. Each public call builds a
 * RestRequest, either inline or through requestFactory, and sends it through ExecuteRequest, which
 * links the caller's token with the client-wide cancellation source. The response is then mapped
 * in a task continuation. List results become snapshots: GetSnapshot fetches a first page of 50
 * and hands Snapshot a reader that serves that page from memory and fetches any other range
 * through Read in parallel batches of at most 50. Disposing the client cancels every request still
 * linked to its source and disposes the session it was given.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Tidal
{
    /// <summary>
    /// Calls that need a signed-in user check iTidalSession.IsAuthenticated first. Non-async
    /// methods throw UnauthenticatedSessionException straight to the caller before any task exists.
    /// The async ones (CreateUserPlaylist, DeleteUserPlaylist, AddPlaylistTracks,
    /// RemovePlaylistTracks) return it inside a faulted task instead.
    /// </summary>
    public class TidalClient : IDisposable
    {
        /// <summary>
        /// Session that sends every request and holds the sign-in state and user id. This client
        /// disposes it in Dispose, so disposing the client also ends the session for any other
        /// holder of it.
        /// </summary>
        private readonly TidalSession iTidalSession;
        /// <summary>
        /// Builds the base requests for the browse-root, artist-album, album-track, playlist-track
        /// and favourites endpoints, rooted at aOptions.BaseUri. Other calls build their
        /// RestRequest inline.
        /// </summary>
        private readonly TidalRequestFactory requestFactory;
        public const string kTidalCodec = "tidalhifi.com";
        /// <summary>
        /// Client-wide cancellation source. Every request's token is linked to it, so cancelling it
        /// in Dispose cancels all requests still running.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;
        private readonly TidalSessionOptions iOptions;
        /// <summary>
        /// Static, so one value is shared by all instances and by the static GetArtworkUri. Each
        /// constructor overwrites it with its own options, so the most recently constructed client
        /// decides artwork URLs for every instance.
        /// </summary>
        static private string ImageResourcesBaseUri = TidalSessionOptions.kImageResourcesBaseUri;

        /// <summary>
        /// Stores the session and options, points the shared artwork base at aOptions, and creates
        /// the request factory and the cancellation source. No request is sent here.
        /// </summary>
        public TidalClient(TidalSession aTidalSession, TidalSessionOptions aOptions)
        {
            iTidalSession = aTidalSession;
            iOptions = aOptions;

            // Writes only when the value differs. Either way the static field ends equal to
            // aOptions.ImageResourcesBaseUri.
            if (ImageResourcesBaseUri != aOptions.ImageResourcesBaseUri)
                ImageResourcesBaseUri = aOptions.ImageResourcesBaseUri;

            requestFactory = new TidalRequestFactory(aOptions.BaseUri);

            iCancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Exposes the client-wide token to other types in the assembly. It reads
        /// CancellationTokenSource.Token, which throws ObjectDisposedException once Dispose has
        /// run.
        /// </summary>
        internal CancellationToken CancellationToken
        {
            get { return iCancellationTokenSource.Token; }
        }

        /// <summary>
        /// Reads the session on every call, so it follows any sign-in or sign-out made through the
        /// session after this client was built.
        /// </summary>
        public bool IsAuthenticated
        {
            get
            {
                return iTidalSession.IsAuthenticated;
            }
        }

        /// <summary>
        /// Turns an image id into a URL by replacing each '-' with '/' and appending the size. For
        /// example, id "ab-cd-ef" with width 640 and height 480 gives
        /// "{base}/ab/cd/ef/640x480.jpg", where base is the shared ImageResourcesBaseUri. A null id
        /// gives an empty string rather than throwing.
        /// </summary>
        internal static string GetArtworkUri(string aUnescapedId, uint aWidth, uint aHeight)
        {
            // Transform uuid to URI
            string url = aUnescapedId != null
                ? String.Format("{0}/{1}/{2}x{3}.jpg", ImageResourcesBaseUri, aUnescapedId.Replace("-", "/"), aWidth, aHeight) : string.Empty;

            return url;
        }

        /// <summary>
        /// Fetches the signed-in user's subscription in one request. The auth check runs before any
        /// task is created.
        /// </summary>
        public Task<Subscription> GetSubscription(CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // AddUrlSegment fills {userId} in the path. Reading UserId repeats the auth check.
            var request =
                RestRequest.Get()
                    .WithUrl("users/{userId}/subscription")
                    .AddUrlSegment("userId", UserId);

            // The continuation only unwraps Data. NotOnCanceled makes the returned task cancelled
            // when the request is cancelled or cancellationToken fires first. If the request
            // faults, reading Result rethrows, so the returned task faults with the request's
            // AggregateException as its inner exception.
            return ExecuteRequest<Subscription>(request, cancellationToken).ContinueWith(aTask => aTask.Result.Data,
                                                                                         cancellationToken,
                                                                                         TaskContinuationOptions.
                                                                                             NotOnCanceled,
                                                                                         TaskScheduler.Default);
        }

        /// <summary>
        /// Fetches all browse roots of one type from "{type}/" as a single unpaged list. Each root
        /// gets RootType set to the requested type, because the Browse* overloads that take an
        /// IBrowseRoot pass RootType and Path on to requestFactory. No auth check is made here.
        /// </summary>
        public Task<ISnapshot<IBrowseRoot>> GetBrowseRoots(string type, CancellationToken cancellationToken)
        {
            return
                GetListSnapshot<BrowseRoot, IBrowseRoot>(() => RestRequest.Get().WithUrl("{root}/").AddUrlSegment("root", type),
                                                         (aBrowseRoot) =>
                                                         {
                                                             aBrowseRoot.RootType = type;
                                                             return aBrowseRoot;
                                                         },
                                                         cancellationToken);
        }

        /// <summary>
        /// Returns the session's user id, or throws UnauthenticatedSessionException when not signed
        /// in. Every overload that takes no userId reads this property. Those overloads therefore
        /// throw synchronously for a signed-out session, even where the next overload has no check
        /// of its own, as with the favourite add and delete calls.
        /// </summary>
        public String UserId
        {
            get
            {
                if (!iTidalSession.IsAuthenticated)
                {
                    throw new UnauthenticatedSessionException();
                }
                return iTidalSession.UserId;
            }
        }

        /// <summary>
        /// Each list call has a chain of overloads that fills in null for existingSnapshot and, for
        /// the IBrowseRoot forms, unpacks RootType and Path. The chain ends in the full overload
        /// that calls GetSnapshot.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowsePlaylists(browseRoot, null, cancellationToken);
        }

        /// <summary>
        /// browseRoot is dereferenced here, so a null root throws NullReferenceException before any
        /// request is built.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(IBrowseRoot browseRoot, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowsePlaylists(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(String rootType, String path, CancellationToken cancellationToken)
        {
            return BrowsePlaylists(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Pages playlists under one browse root. GetSnapshot and Read call the lambda again for
        /// every page, so each page starts from a fresh factory request before limit and offset are
        /// added to it.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> BrowsePlaylists(String rootType, String path, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Playlist, IPlaylist>(() => requestFactory.GetBrowseRootPlaylists(rootType, path),
                                                   (aItem) => aItem, existingSnapshot,
                                                   cancellationToken);
        }

        /// <summary>
        /// Unlike its siblings, this overload skips the two-argument form and passes null directly;
        /// the outcome is the same.
        /// </summary>
        public Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowseArtists(browseRoot.RootType, browseRoot.Path, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(IBrowseRoot browseRoot, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowseArtists(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> BrowseArtists(String rootType, String path, CancellationToken cancellationToken)
        {
            return BrowseArtists(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Items need no conversion, so the cast function is the identity and each Artist is
        /// returned as IArtist.
        /// </summary>
        public Task<ISnapshot<IArtist>> BrowseArtists(String rootType, String path, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Artist, IArtist>(() => requestFactory.GetBrowseRootArtists(rootType, path), (aItem) => aItem,
                                             existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowseAlbums(browseRoot, null, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(IBrowseRoot browseRoot, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowseAlbums(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> BrowseAlbums(String rootType, String path, CancellationToken cancellationToken)
        {
            return BrowseAlbums(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Same paging as BrowsePlaylists, using the album request from requestFactory.
        /// </summary>
        public Task<ISnapshot<IAlbum>> BrowseAlbums(String rootType, String path, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Album, IAlbum>(() => requestFactory.GetBrowseRootAlbums(rootType, path), (aItem) => aItem,
                                           existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot browseRoot, CancellationToken cancellationToken)
        {
            return BrowseTracks(browseRoot, null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(IBrowseRoot browseRoot, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return BrowseTracks(browseRoot.RootType, browseRoot.Path, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> BrowseTracks(String rootType, String path, CancellationToken cancellationToken)
        {
            return BrowseTracks(rootType, path, null, cancellationToken);
        }

        /// <summary>
        /// Same paging as BrowsePlaylists, using the track request from requestFactory.
        /// </summary>
        public Task<ISnapshot<ITrack>> BrowseTracks(String rootType, String path, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Track, ITrack>(() => requestFactory.GetBrowseRootTracks(rootType, path), (aItem) => aItem,
                                           existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Both short forms resolve the signed-in user's id through UserId, so they throw when
        /// signed out.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(CancellationToken cancellationToken)
        {
            return GetUserPlaylists(null, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserPlaylists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Lists any user's playlists; only the session has to be signed in. The check runs when
        /// this is called, before the first page request is sent.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserPlaylists(String userId, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Playlist, IPlaylist>(() => RestRequest.Get().WithUrl("users/{id}/playlists").AddUrlSegment("id", userId), (aItem) => aItem,
                                                 existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Creates a playlist for the signed-in user with the title in the request body, and
        /// returns the created playlist from the response. Because the method is async, a
        /// signed-out session yields a faulted task rather than a synchronous throw.
        /// </summary>
        public async Task<IPlaylist> CreateUserPlaylist(String title, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Post()
                                     .WithUrl("users/{id}/playlists")
                                     .AddUrlSegment("id", UserId)
                                     .AddToRequestBody("title", title);

            // ConfigureAwait(false) resumes off the caller's synchronization context, so a caller
            // blocking on the returned task from such a context does not wait on itself.
            var response = (await ExecuteRequest<Playlist>(request, cancellationToken).ConfigureAwait(false));

            return response.Data;
        }

        /// <summary>
        /// A null playlist is passed on as a null uuid rather than throwing here.
        /// </summary>
        public Task<bool> DeleteUserPlaylist(IPlaylist playlist, CancellationToken cancellationToken)
        {
            return DeleteUserPlaylist(playlist?.Uuid, cancellationToken);
        }

        /// <summary>
        /// Deletes a playlist with DELETE playlists/{uuid} and returns the response's WasSuccess
        /// flag. The auth check sits inside the async body, so a signed-out session faults the
        /// returned task.
        /// </summary>
        public async Task<bool> DeleteUserPlaylist(String uuid, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            Do.Assert(!String.IsNullOrEmpty(uuid), "Playlist ID is empty");

            var request = RestRequest.Delete()
                                     .WithUrl("playlists/{id}")
                                     .AddUrlSegment("id", uuid);

            var response = await ExecuteRequest(request, cancellationToken).ConfigureAwait(false);

            return response.WasSuccess;
        }

        /// <summary>
        /// Appends tracks to a playlist in a single POST. The track ids go in the body as one
        /// comma-separated string, with onArtifactNotFound set to FAIL. The playlist and track
        /// conditions are checked before the auth check.
        /// </summary>
        public async Task<bool> AddPlaylistTracks(IPlaylist playlist, IReadOnlyList<ITrack> tracks, CancellationToken cancellationToken)
        {
            Do.Assert(playlist?.Uuid != null, "NULL playlist or playlist ID");
            Do.Assert(tracks != null && tracks.Count > 0, "No tracks to add");

            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            // One track sends its id alone; several are joined, so ids 12, 34 and 56 become
            // "12,34,56". The single case skips Join but yields the same text.
            var trackIds = tracks.Count == 1 ? tracks[0].Id.ToString() : string.Join(",", tracks.Select(x => x.Id));

            var request = RestRequest.Post()
                                     .WithUrl("playlists/{uuid}/items")
                                     .AddUrlSegment("uuid", playlist.Uuid)
                                     .AddToRequestBody("trackIds", trackIds)
                                     .AddToRequestBody("onArtifactNotFound", "FAIL");

            // response
            var response = (await ExecuteRequest<Boolean>(request, cancellationToken).ConfigureAwait(false));

            return response.WasSuccess;
        }

        /// <summary>
        /// Removes count tracks starting at startingIndex. The range goes into the path as
        /// start,count, so starting at 3 and removing 2 sends DELETE "playlists/{uuid}/items/3,2".
        /// The conditions compare the range with playlist.NumberOfTracks: with 10 tracks, start 8
        /// with count 2 passes, but count 3 does not.
        /// </summary>
        public async Task<bool> RemovePlaylistTracks(IPlaylist playlist, uint startingIndex, uint count, CancellationToken cancellationToken)
        {
            Do.Assert(playlist?.Uuid != null, "NULL playlist or playlist ID");
            Do.Assert(startingIndex <= (playlist?.NumberOfTracks ?? 0), "Starting index too high");
            Do.Assert(startingIndex + count <= (playlist?.NumberOfTracks ?? 0), "Count too large");

            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = RestRequest.Delete()
                                     .WithUrl("playlists/{uuid}/items/{start},{count}")
                                     .AddUrlSegment("uuid", playlist.Uuid)
                                     .AddUrlSegment("start", startingIndex)
                                     .AddUrlSegment("count", count);

            // response
            var response = (await ExecuteRequest<Boolean>(request, cancellationToken).ConfigureAwait(false));

            return response.WasSuccess;
        }

        /// <summary>
        /// Reads one playlist by uuid without an auth check. ExecuteSynchronously runs the small
        /// Data unwrap on the thread that completes the request instead of queueing it.
        /// NotOnCanceled turns a cancelled request into a cancelled result, while a fault rethrows
        /// from Result and faults the task.
        /// </summary>
        public Task<IPlaylist> GetPlaylist(String uuId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("playlists/{uuid}")
                                     .AddUrlSegment("uuid", uuId);

            var task =
                ExecuteRequest<Playlist>(request, cancellationToken).ContinueWith<IPlaylist>(t => t.Result.Data,
                                                                                             cancellationToken,
                                                                                             TaskContinuationOptions.
                                                                                                 ExecuteSynchronously |
                                                                                             TaskContinuationOptions.
                                                                                                 NotOnCanceled,
                                                                                             TaskScheduler.
                                                                                                 Default);

            return task;
        }

        /// <summary>
        /// Same pattern as GetPlaylist for a numeric artist id; the result is Data typed as
        /// IArtist.
        /// </summary>
        public Task<IArtist> GetArtist(UInt32 id, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("artists/{id}")
                                     .AddUrlSegment("id", id);

            var task = ExecuteRequest<Artist>(request, cancellationToken).ContinueWith<IArtist>(t => t.Result.Data,
                                                                                               cancellationToken,
                                                                                               TaskContinuationOptions.
                                                                                                   ExecuteSynchronously |
                                                                                               TaskContinuationOptions
                                                                                                   .NotOnCanceled,
                                                                                               TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Same pattern as GetArtist, reading albums/{id}.
        /// </summary>
        public Task<IAlbum> GetAlbum(UInt32 id, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("albums/{id}")
                                     .AddUrlSegment("id", id);

            var task = ExecuteRequest<Album>(request, cancellationToken).ContinueWith<IAlbum>(t => t.Result.Data,
                                                                                              cancellationToken,
                                                                                              TaskContinuationOptions.
                                                                                                  ExecuteSynchronously |
                                                                                              TaskContinuationOptions.
                                                                                                  NotOnCanceled,
                                                                                              TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Reads an album's credits as a plain list rather than a snapshot. Each entry has
        /// Deserialize called with this client before it is added, and the result keeps the
        /// response order. Unlike the single-item reads, this continuation has no
        /// ExecuteSynchronously, so it is queued on the default scheduler.
        /// </summary>
        public Task<IEnumerable<IContributorEntry>> GetAlbumContributors(UInt32 albumId, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("albums/{id}/credits")
                                     .AddUrlSegment("id", albumId);

            var task = ExecuteRequest<List<ContributorEntry>>(request, cancellationToken).ContinueWith<IEnumerable<IContributorEntry>>(t =>
            {
                // deserialize
                var result = t.Result.Data;
                var list = new List<IContributorEntry>();

                foreach (var item in result)
                {
                    item.Deserialize(this);
                    list.Add(item);
                }

                return list;
            },
                                                              cancellationToken,
                                                              TaskContinuationOptions.
                                                                  NotOnCanceled,
                                                              TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Reads an artist biography; the includeImageLink flag is sent as the includeImageLinks
        /// query parameter.
        /// </summary>
        public Task<IArtistBiography> GetArtistBio(UInt32 artistId, Boolean includeImageLink, CancellationToken cancellationToken)
        {
            var request = RestRequest.Get()
                                     .WithUrl("artists/{id}/bio")
                                     .AddUrlSegment("id", artistId)
                                     .AddQueryString("includeImageLinks", includeImageLink);

            var task = ExecuteRequest<ArtistBiography>(request, cancellationToken).ContinueWith<IArtistBiography>(
                t => t.Result.Data,
                cancellationToken,
                TaskContinuationOptions.NotOnCanceled,
                TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Pages an artist's top tracks from artists/{id}/toptracks, using the same 50-item paging
        /// as other snapshots.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetArtistsTopTracks(UInt32 artistId, CancellationToken cancellationToken)
        {
            return GetArtistsTopTracks(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetArtistsTopTracks(UInt32 artistId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Track, ITrack>(() => RestRequest.Get().WithUrl("artists/{id}/toptracks").AddUrlSegment("id", artistId), (aItem) => aItem,
                                           existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetArtistAlbums(UInt32 artistId, EAlbumTypeFilter typeFilter, CancellationToken cancellationToken)
        {
            return GetArtistAlbums(artistId, typeFilter, null, cancellationToken);
        }

        /// <summary>
        /// requestFactory.GetArtistAlbums builds the request from artistId and typeFilter; the
        /// result is paged like any snapshot.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetArtistAlbums(UInt32 artistId, EAlbumTypeFilter typeFilter, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Album, IAlbum>(() => requestFactory.GetArtistAlbums(artistId, typeFilter), (aItem) => aItem,
                                           existingSnapshot,
                                           cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetAlbumTracks(UInt32 albumId, CancellationToken cancellationToken)
        {
            return GetAlbumTracks(albumId, null, cancellationToken);
        }

        /// <summary>
        /// Album tracks are paged through requestFactory with no auth check.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetAlbumTracks(UInt32 albumId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Track, ITrack>(() => requestFactory.GetAlbumTracks(albumId), (aItem) => aItem, existingSnapshot,
                                           cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetSimiliarArtists(UInt32 artistId, CancellationToken cancellationToken)
        {
            return GetSimiliarArtists(artistId, null, cancellationToken);
        }

        /// <summary>
        /// The four artist-list calls that follow differ only in the path after artists/{id}:
        /// similar, followers, related and influencers.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetSimiliarArtists(UInt32 artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Artist, IArtist>(() => RestRequest.Get().WithUrl("artists/{id}/similar").AddUrlSegment("id", artistId),
                                             (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistFollowers(UInt32 artistId, CancellationToken cancellationToken)
        {
            return GetArtistFollowers(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistFollowers(UInt32 artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Artist, IArtist>(
                    () => RestRequest.Get().WithUrl("artists/{id}/followers").AddUrlSegment("id", artistId), (aItem) => aItem,
                    existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetRelatedArtists(UInt32 artistId, CancellationToken cancellationToken)
        {
            return GetRelatedArtists(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetRelatedArtists(UInt32 artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Artist, IArtist>(() => RestRequest.Get().WithUrl("artists/{id}/related").AddUrlSegment("id", artistId),
                                             (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistInfluencers(UInt32 artistId, CancellationToken cancellationToken)
        {
            return GetArtistInfluencers(artistId, null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetArtistInfluencers(UInt32 artistId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Artist, IArtist>(
                    () => RestRequest.Get().WithUrl("artists/{id}/influencers").AddUrlSegment("id", artistId),
                    (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetPlaylistTracks(String aPlaylistId, CancellationToken aCancellationToken)
        {
            return GetPlaylistTracks(aPlaylistId, null, aCancellationToken);
        }

        /// <summary>
        /// Playlist tracks are paged by playlist id through requestFactory, with no auth check
        /// here.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetPlaylistTracks(String aPlaylistId, ISnapshot<ITrack> aExistingSnapshot, CancellationToken aCancellationToken)
        {
            return GetSnapshot<Track, ITrack>(() =>
                requestFactory.GetPlaylistTracks(aPlaylistId), (aItem) => aItem, aExistingSnapshot, aCancellationToken);
        }

        public Task<ISnapshot<IAlbum>> SearchAlbums(String query, CancellationToken cancellationToken)
        {
            return SearchAlbums(query, null, cancellationToken);
        }

        /// <summary>
        /// Search calls put the text in the query parameter "query" and page the results like any
        /// snapshot. A search with 120 hits first loads 50 and fetches the rest only when a later
        /// range is read.
        /// </summary>
        public Task<ISnapshot<IAlbum>> SearchAlbums(String query, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Album, IAlbum>(() => RestRequest.Get().WithUrl("search/albums").AddQueryString("query", query),
                                           (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> SearchArtists(String query, CancellationToken cancellationToken)
        {
            return SearchArtists(query, null, cancellationToken);
        }

        /// <summary>
        /// Same as SearchAlbums against search/artists.
        /// </summary>
        public Task<ISnapshot<IArtist>> SearchArtists(String query, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Artist, IArtist>(() => RestRequest.Get().WithUrl("search/artists").AddQueryString("query", query),
                                                     (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> SearchTracks(String query, CancellationToken cancellationToken)
        {
            return SearchTracks(query, null, cancellationToken);
        }

        /// <summary>
        /// Same as SearchAlbums against search/tracks.
        /// </summary>
        public Task<ISnapshot<ITrack>> SearchTracks(String query, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Track, ITrack>(() => RestRequest.Get().WithUrl("search/tracks").AddQueryString("query", query),
                                           (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> SearchPlaylists(String query, CancellationToken cancellationToken)
        {
            return SearchPlaylists(query, null, cancellationToken);
        }

        /// <summary>
        /// Same as SearchAlbums against search/playlists.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> SearchPlaylists(String query, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Playlist, IPlaylist>(
                    () => RestRequest.Get().WithUrl("search/playlists").AddQueryString("query", query),
                    (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetTrackRadio(UInt32 trackId, CancellationToken cancellationToken)
        {
            return GetTrackRadio(trackId, null, cancellationToken);
        }

        /// <summary>
        /// Pages a radio track list seeded by one track id, from tracks/{id}/radio.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetTrackRadio(UInt32 trackId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return
                GetSnapshot<Track, ITrack>(() => RestRequest.Get().WithUrl("tracks/{id}/radio").AddUrlSegment("id", trackId),
                                           (item) => item, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(CancellationToken cancellationToken)
        {
            return GetUserFavouriteAlbums(null, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouriteAlbums(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Reads the user's favourite ids in one request and returns FavouritesSummary directly
        /// instead of a snapshot.
        /// </summary>
        public Task<FavouritesSummary> GetUserFavourites(CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            var request = 
                RestRequest.Get()
                    .WithUrl("users/{id}/favorites/ids")
                    .AddUrlSegment("id", UserId);

            var task =
                ExecuteRequest<FavouritesSummary>(request, cancellationToken)
                    .ContinueWith(
                        aTask =>
                        {
                            return aTask.Result.Data;
                        }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Favourites arrive wrapped in Favourite&lt;Album&gt;. The cast copies the wrapper's
        /// Created time into the album's FavouritedAt and returns the album itself, so callers can
        /// see when each item was favourited. Because the reader re-runs Select, the cast runs
        /// again each time the cached first page is served, setting the same value.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserFavouriteAlbums(String userId, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Favourite<Album>, IAlbum>(() => requestFactory.GetFavouriteAlbums(userId), (aSrc) =>
                    {
                        aSrc.Item.FavouritedAt = aSrc.Created;
                        return aSrc.Item;
                    }, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(CancellationToken cancellationToken)
        {
            return GetUserFavouritePlaylists(null, cancellationToken);
        }

        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouritePlaylists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same unwrapping as GetUserFavouriteAlbums, for playlists.
        /// </summary>
        public Task<ISnapshot<IPlaylist>> GetUserFavouritePlaylists(String userId, ISnapshot<IPlaylist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Favourite<Playlist>, IPlaylist>(() => requestFactory.GetFavouritePlaylists(userId), (aSrc) =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created;
                    return aSrc.Item;
                }, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(CancellationToken cancellationToken)
        {
            return GetUserFavouriteTracks(null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouriteTracks(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same unwrapping as GetUserFavouriteAlbums, for tracks.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetUserFavouriteTracks(String userId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Favourite<Track>, ITrack>(() => requestFactory.GetFavouriteTracks(userId), (aSrc) =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created;
                    return aSrc.Item;
                }, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(CancellationToken cancellationToken)
        {
            return GetUserFavouriteArtists(null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserFavouriteArtists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same unwrapping as GetUserFavouriteAlbums, for artists.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetUserFavouriteArtists(String userId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Favourite<Artist>, IArtist>(() => requestFactory.GetFavouriteArtists(userId), (aSrc) =>
                {
                    aSrc.Item.FavouritedAt = aSrc.Created;
                    return aSrc.Item;
                }, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// The one-argument form reads UserId, so it throws when signed out. The userId form has no
        /// check of its own.
        /// </summary>
        public Task<Boolean> AddUserFavouriteAlbum(uint albumId, CancellationToken cancellationToken)
        {
            return AddUserFavouriteAlbum(UserId, albumId, cancellationToken);
        }

        /// <summary>
        /// Adds an album to a user's favourites, with albumId sent in the POST body.
        /// </summary>
        public Task<Boolean> AddUserFavouriteAlbum(String userId, uint albumId, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Post()
                    .WithUrl("users/{id}/favorites/albums")
                    .AddUrlSegment("id", userId)
                    .AddToRequestBody("albumId", albumId);

            // With OnlyOnRanToCompletion, the continuation runs only if the request completed. A
            // faulted or cancelled request leaves the returned task cancelled, so callers see a
            // cancellation instead of the request's error. A completed request yields WasSuccess.
            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<Boolean> DeleteUserFavouriteAlbum(uint albumId, CancellationToken cancellationToken)
        {
            return DeleteUserFavouriteAlbum(UserId, albumId, cancellationToken);
        }

        /// <summary>
        /// Removes an album favourite, with the album id in the DELETE path. As in
        /// AddUserFavouriteAlbum, a failed request surfaces as a cancelled task.
        /// </summary>
        public Task<Boolean> DeleteUserFavouriteAlbum(String userId, uint albumId, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Delete()
                    .WithUrl("users/{id}/favorites/albums/{albumId}")
                    .AddUrlSegment("id", userId)
                    .AddUrlSegment("albumId", albumId);

            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<Boolean> AddUserFavouriteArtist(uint artistId, CancellationToken cancellationToken)
        {
            return AddUserFavouriteArtist(UserId, artistId, cancellationToken);
        }

        /// <summary>
        /// Adds an artist favourite, with artistId in the POST body. Failures surface as a
        /// cancelled task.
        /// </summary>
        public Task<Boolean> AddUserFavouriteArtist(String userId, uint artistId, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Post()
                    .WithUrl("users/{id}/favorites/artists")
                    .AddUrlSegment("id", userId)
                    .AddToRequestBody("artistId", artistId);

            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<Boolean> DeleteUserFavouriteArtist(uint artistId, CancellationToken cancellationToken)
        {
            return DeleteUserFavouriteArtist(UserId, artistId, cancellationToken);
        }

        /// <summary>
        /// Removes an artist favourite, with the id in the path. Failures surface as a cancelled
        /// task.
        /// </summary>
        public Task<Boolean> DeleteUserFavouriteArtist(String userId, uint artistId, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Delete()
                    .WithUrl("users/{id}/favorites/artists/{artistId}")
                    .AddUrlSegment("id", userId)
                    .AddUrlSegment("artistId", artistId);

            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<Boolean> AddUserFavouritePlaylist(string playlistUuid, CancellationToken cancellationToken)
        {
            return AddUserFavouritePlaylist(UserId, playlistUuid, cancellationToken);
        }

        /// <summary>
        /// Adds a playlist favourite. The playlist is identified by its uuid string under the body
        /// key "uuid".
        /// </summary>
        public Task<Boolean> AddUserFavouritePlaylist(string userId, string playlistUuid, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Post()
                    .WithUrl("users/{id}/favorites/playlists")
                    .AddUrlSegment("id", userId)
                    .AddToRequestBody("uuid", playlistUuid);

            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<Boolean> DeleteUserFavouritePlaylist(string playlistUuid, CancellationToken cancellationToken)
        {
            return DeleteUserFavouritePlaylist(UserId, playlistUuid, cancellationToken);
        }

        /// <summary>
        /// Removes a playlist favourite, with the uuid in the path. Failures surface as a cancelled
        /// task.
        /// </summary>
        public Task<Boolean> DeleteUserFavouritePlaylist(string userId, string playlistUuid, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Delete()
                    .WithUrl("users/{id}/favorites/playlists/{uuid}")
                    .AddUrlSegment("id", userId)
                    .AddUrlSegment("uuid", playlistUuid);

            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<Boolean> AddUserFavouriteTrack(UInt32 trackId, CancellationToken cancellationToken)
        {
            return AddUserFavouriteTrack(UserId, trackId, cancellationToken);
        }

        /// <summary>
        /// Adds a track favourite. The continuation is returned directly, with the same
        /// OnlyOnRanToCompletion behaviour as the other favourite calls.
        /// </summary>
        public Task<Boolean> AddUserFavouriteTrack(String userId, UInt32 trackId, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Post()
                    .WithUrl("users/{id}/favorites/tracks")
                    .AddUrlSegment("id", userId)
                    .AddToRequestBody("trackId", trackId);

            return
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }

        public Task<Boolean> DeleteUserFavouriteTrack(UInt32 trackId, CancellationToken cancellationToken)
        {
            return DeleteUserFavouriteTrack(UserId, trackId, cancellationToken);
        }

        /// <summary>
        /// Removes a track favourite, with the id in the path. Failures surface as a cancelled
        /// task.
        /// </summary>
        public Task<Boolean> DeleteUserFavouriteTrack(String userId, UInt32 trackId, CancellationToken cancellationToken)
        {
            var request =
                RestRequest.Delete()
                    .WithUrl("users/{id}/favorites/tracks/{trackId}")
                    .AddUrlSegment("id", userId)
                    .AddUrlSegment("trackId", trackId);

            var task =
                ExecuteRequest(request, cancellationToken).ContinueWith<Boolean>(
                    t => t.Result.WasSuccess,
                    cancellationToken, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);

            return task;
        }

        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(CancellationToken cancellationToken)
        {
            return GetUserRecommendedAlbums(null, cancellationToken);
        }

        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserRecommendedAlbums(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Recommendation lists check sign-in, then page users/{id}/recommendations/albums like any
        /// snapshot.
        /// </summary>
        public Task<ISnapshot<IAlbum>> GetUserRecommendedAlbums(String userId, ISnapshot<IAlbum> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Album, IAlbum>(
                    () => RestRequest.Get().WithUrl("users/{id}/recommendations/albums").AddUrlSegment("id", userId),
                    (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(CancellationToken cancellationToken)
        {
            return GetUserRecommendedTracks(null, cancellationToken);
        }

        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserRecommendedTracks(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same as GetUserRecommendedAlbums for tracks.
        /// </summary>
        public Task<ISnapshot<ITrack>> GetUserRecommendedTracks(String userId, ISnapshot<ITrack> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Track, ITrack>(
                    () => RestRequest.Get().WithUrl("users/{id}/recommendations/tracks").AddUrlSegment("id", userId),
                    (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(CancellationToken cancellationToken)
        {
            return GetUserRecommendedArtists(null, cancellationToken);
        }

        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            return GetUserRecommendedArtists(UserId, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Same as GetUserRecommendedAlbums for artists.
        /// </summary>
        public Task<ISnapshot<IArtist>> GetUserRecommendedArtists(String userId, ISnapshot<IArtist> existingSnapshot, CancellationToken cancellationToken)
        {
            if (!iTidalSession.IsAuthenticated)
            {
                throw new UnauthenticatedSessionException();
            }

            return
                GetSnapshot<Artist, IArtist>(
                    () => RestRequest.Get().WithUrl("users/{id}/recommendations/artists").AddUrlSegment("id", userId),
                    (aItem) => aItem, existingSnapshot, cancellationToken);
        }

        /// <summary>
        /// Loads the first 50 items at offset 0 and wraps them in a Snapshot, handing it Total from
        /// that response and a reader for later reads. A read of up to 50 items from index 0 is
        /// answered from the stored page with no new request, so (0, 20) yields the first 20. Any
        /// other range, such as (0, 60) or (50, 10), goes to Read. aRequestFn is kept so each later
        /// page starts from a fresh request.
        /// </summary>
        private Task<ISnapshot<TDest>> GetSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn,
                                                                   Func<TSource, TDest> aCastFn,
                                                                   ISnapshot<TDest> aExistingSnapshot,
                                                                   CancellationToken aCancellationToken)
        {
            // The page size 50 here must agree with the aCount <= 50 test in the reader and with
            // range in Read. A smaller first page here would let the reader return fewer items
            // than it was asked for.
            var request = aRequestFn()
                .AddQueryString("limit", 50)
                .AddQueryString("offset", 0);

            var task =
                ExecuteRequest<DeserializableFragment<TSource>>(request, aCancellationToken).ContinueWith(aTask =>
                {
                    var searchResult = aTask.Result.Data;

                    var snapshot = new Snapshot<TSource, TDest>(searchResult.Total,
                                                               (aIndex, aCount,
                                                                aClientCancellationToken,
                                                                aCallback,
                                                                aErrorCallback, aModifiedCallback) =>
                                                               {
                                                                   // When the whole list is shorter than aCount, the
                                                                   // stored page holds fewer items and Take returns
                                                                   // only what exists.
                                                                   if (aIndex == 0 && aCount <= 50)
                                                                   {
                                                                       // Select and Take are lazy, so aCastFn runs when the
                                                                       // fragment's items are enumerated, not at this line.
                                                                       var items = searchResult.Items.Select((x) => aCastFn(x));
                                                                       aCallback(new Fragment<TDest>(aIndex, items.Take((int)aCount)));
                                                                   }
                                                                   else
                                                                   {
                                                                       // aClientCancellationToken comes from the snapshot's
                                                                       // reader, not from aCancellationToken. A later page
                                                                       // can therefore be cancelled on its own after the
                                                                       // first load has finished.
                                                                       Read(aRequestFn, aIndex, aCount,
                                                                            aClientCancellationToken, aCallback,
                                                                            aErrorCallback, aCastFn);
                                                                   }
                                                               });

                    // Upcasts to the interface so the continuation's result type matches the
                    // declared Task<ISnapshot<TDest>>.
                    return (ISnapshot<TDest>)snapshot;
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Loads a whole list in one request with no limit or offset, and wraps it in a
        /// ListSnapshot that converts items with aCastFn. Only GetBrowseRoots uses it.
        /// </summary>
        private Task<ISnapshot<TDest>> GetListSnapshot<TSource, TDest>(Func<IRestRequest> aRequestFn,
                                                                       Func<TSource, TDest> aCastFn,
                                                                       CancellationToken aCancellationToken)
        {
            var request = aRequestFn();

            var task =
                ExecuteRequest<List<TSource>>(request, aCancellationToken).ContinueWith(aTask =>
                {
                    var response = aTask.Result.Data;

                    var snapshot = new ListSnapshot<TSource, TDest>(response, aCastFn);
                    return (ISnapshot<TDest>)snapshot;
                }, aCancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default);

            return task;
        }

        /// <summary>
        /// Sends a request through the session with a fresh token source linked to both the
        /// caller's token and the client-wide one, so either can cancel it. The plain ContinueWith
        /// runs whatever the outcome and disposes the linked source, releasing its registrations on
        /// both parent tokens. The session's own task is returned, not that continuation, so
        /// callers see its fault or cancellation unchanged.
        /// </summary>
        private Task<IRestResponse<T>> ExecuteRequest<T>(IRestRequest request, CancellationToken aCancellationToken) where T : new()
        {
            var tokenSource = CreateLinkedSourceForRequest(aCancellationToken);
            var task = iTidalSession.Execute<T>(request, tokenSource.Token);
            task.ContinueWith(_ => tokenSource.Dispose());
            return task;
        }

        /// <summary>
        /// Same as the generic form, for requests whose body is not deserialized; it returns
        /// IRestResponse without Data.
        /// </summary>
        private Task<IRestResponse> ExecuteRequest(IRestRequest request, CancellationToken aCancellationToken)
        {
            var tokenSource = CreateLinkedSourceForRequest(aCancellationToken);
            var task = iTidalSession.Execute(request, tokenSource.Token);
            task.ContinueWith(_ => tokenSource.Dispose());
            return task;
        }

        /// <summary>
        /// Fetches aCount items starting at aIndex as parallel requests of at most 50 each. It then
        /// calls aCallback once with one fragment in index order, or aErrorCallback once with a
        /// failure. Nothing is returned; results arrive only through the callbacks, and
        /// cancellation reports to neither.
        /// </summary>
        private void Read<TSource, TDest>(Func<IRestRequest> aRequestFn, uint aIndex, uint aCount,
                                          CancellationToken aCancellationToken, Action<IFragment<TDest>> aCallback, Action<Exception> aErrorCallback,
                                          Func<TSource, TDest> aCastFn)
        {
            var tasks = new List<Task<IRestResponse<DeserializableFragment<TSource>>>>();

            // Batch size; matches the first page size in GetSnapshot.
            var range = 50u;

            var remaining = aCount;
            var offset = aIndex;

            // Trace for aIndex 120 and aCount 130: requests go out at offset 120 with limit 50,
            // offset 170 with limit 50, then offset 220 with limit 30, after which remaining is 0.
            // batchCount never exceeds remaining, so the unsigned subtraction stays at or above
            // zero. With aCount 0 the loop builds nothing, and TaskFactory.ContinueWhenAll rejects
            // the empty array with an ArgumentException.
            while (remaining != 0)
            {
                var batchCount = Math.Min(remaining, range);

                var request = aRequestFn()
                    .AddQueryString("limit", batchCount)
                    .AddQueryString("offset", offset);

                // Every batch request starts here before any of them completes. tasks keeps them
                // in offset order, which the merge below depends on.
                tasks.Add(ExecuteRequest<DeserializableFragment<TSource>>(request, aCancellationToken));

                remaining -= batchCount;
                offset += batchCount;
            }

            // Runs once every batch has finished, whether it completed, faulted or was cancelled.
            Task.Factory.ContinueWhenAll(tasks.ToArray(), aTasks =>
            {
                // A cancelled reader gets no callback at all, even if some batches succeeded.
                if (aCancellationToken.IsCancellationRequested)
                    return;

                // faulted is a lazy query, re-evaluated by Any, the loop and First. The task
                // states no longer change at this point, so each pass sees the same tasks.
                var faulted = aTasks.Where(t => t.IsFaulted);

                if (faulted.Any())
                {
                    foreach (var task in faulted)
                    {
                        // Handle with a predicate that returns true marks every inner exception of
                        // each faulted batch as observed, so none is later reported as an
                        // unobserved task exception.
                        task.Exception.Handle((e) => true);
                    }

                    // Only the first faulted batch's first inner exception is passed on; errors
                    // from other batches are dropped.
                    aErrorCallback(faulted.First().Exception.InnerException);
                }
                else
                {
                    // A batch cancelled through its linked token, for example by Dispose
                    // cancelling the client-wide source, ends the read silently when nothing
                    // faulted.
                    if (aTasks.Any(t => t.IsCanceled))
                        return;

                    // SelectMany walks the batches in the order they were queued, so items stay in
                    // offset order. Take caps the result at aCount even if a batch returns more
                    // than its limit.
                    var items = aTasks.SelectMany((t) => t.Result.Data.Items).Select((x) => aCastFn(x));
                    aCallback(new Fragment<TDest>(aIndex, items.Take((int)aCount)));
                }
            });
        }

        /// <summary>
        /// Links the caller's token with the client-wide one. After Dispose the source is cancelled
        /// and disposed, and reading its Token would throw ObjectDisposedException, so an
        /// already-cancelled token is used in its place; IsCancellationRequested can still be read
        /// after disposal. Requests made after Dispose therefore start out cancelled.
        /// </summary>
        private CancellationTokenSource CreateLinkedSourceForRequest(CancellationToken providedToken)
        {
            var tokenForLinking = iCancellationTokenSource.IsCancellationRequested
                ? new CancellationToken(true)
                : iCancellationTokenSource.Token;
            return CancellationTokenSource.CreateLinkedTokenSource(tokenForLinking, providedToken);
        }

        /// <summary>
        /// Runs the disposing path, then tells the runtime to skip finalization for this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cancel comes before Dispose so that requests still linked to the client-wide source are
        /// cancelled while the source is valid. The session is disposed last, after which this
        /// client cannot send anything.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();

                iTidalSession.Dispose();
            }
        }
    }
}
