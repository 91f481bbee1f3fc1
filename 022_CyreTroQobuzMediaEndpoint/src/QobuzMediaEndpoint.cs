/*
 * Gives the media browser access to Qobuz: it creates browse sessions, lists the tabs, and carries
 * out favourite and playlist changes. The constructor builds one client factory, one datum factory
 * and one favourites manager over the given session, and every session created afterwards shares
 * them and the single cancellation token. Favourite changes reported by the manager are raised
 * again as EventFavouritesChanged. Playlist calls turn media data into Qobuz ids, call the
 * playlist client and wrap the outcome in PlaylistResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    /// <summary>
    /// The Qobuz media endpoint. Its sessions browse and search through one signed-in QobuzSession,
    /// which it owns; favourites and the user's own playlists are changed through the same session.
    /// </summary>
    public class QobuzMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites, IMediaEndpointPlaylists
    {
        /// <summary>
        /// The endpoint id is the client's codec constant, so the same value names the browse tree
        /// and ServiceId.
        /// </summary>
        public const string kId = QobuzClient.kQobuzCodec;
        private const string kNotSupportedByQobuz = "Not supported by Qobuz";

        private readonly IWatchableThread iThread;
        private readonly ITagManager iTagManager;
        private readonly QobuzSession iSession;
        private readonly QobuzClientFactory iClientFactory;
        private readonly QobuzMediaDatumFactory iDatumFactory;
        private readonly QobuzFavouritesManager iFavouritesManager;
        private readonly Func<string[], ILocalisation> iLocalisation;
        /// <summary>
        /// One token source lasts as long as the endpoint; its token goes to every session, to the
        /// favourites manager and to the playlist calls, so Dispose stops them all together.
        /// </summary>
        private readonly CancellationTokenSource iCancellationTokenSource;
        private readonly IDisposable iFavouritesSubscription;

        public QobuzMediaEndpoint(ILog aLog, IWatchableThread aThread, ITagManager aTagManager, QobuzSession aSession, Func<string[], ILocalisation> aLocalisation)
        {
            iThread = aThread;
            iTagManager = aTagManager;
            iSession = aSession;
            iLocalisation = aLocalisation;
            iCancellationTokenSource = new CancellationTokenSource();
            iClientFactory = new QobuzClientFactory(aSession);

            // The datum factory and the favourites manager are given this same BrowseTreeSupport
            // instance, built for the endpoint's id.
            var browseTreeSupport = new BrowseTreeSupport(kId, aTagManager);
            iDatumFactory = new QobuzMediaDatumFactory(aTagManager, browseTreeSupport, aLog);
            iFavouritesManager = new QobuzFavouritesManager(aLog, iClientFactory.FavouriteClient, browseTreeSupport, iCancellationTokenSource);
            // The subscription is kept so Dispose can end it; the event carries only
            // EventArgs.Empty, so the changed tags reach only subscribers of WhenFavouritesChange.
            iFavouritesSubscription = iFavouritesManager.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Id => kId;
        public string Name => "Qobuz";
        public string ManufacturerName => "Qobuz";
        public string ServiceId => kId;

        public IEnumerable<string> Attributes => new[] { ProxyMediaEndpointExtensions.kAttributeList, ProxyMediaEndpointExtensions.kAttributeSearch };

        /// <summary>
        /// The session is handed over on the watchable thread, with the labels for aLocale.
        /// </summary>
        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            // The session is built inside the scheduled action, so both its construction and the
            // callback run on the watchable thread.
            iThread.Schedule(() => aCallback(new QobuzMediaEndpointSession(iTagManager, iThread, iClientFactory, iLocalisation(aLocale), iCancellationTokenSource.Token, iFavouritesManager, iDatumFactory)));
        }

        /// <summary>
        /// The tabs ("title,tag id") are the roots Discover, Genres and My Qobuz, given at once.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // Each tab is "label,tag id"; for example, a label "Discover" with a featured tag id
            // of 12 gives "Discover,12".
            var text = iLocalisation(aLocale);
            aCallback(new[]
            {
                text.DiscoverTab + "," + iTagManager.Browse.Featured.Id,
                text.GenreTab + "," + iTagManager.Browse.Genres.Id,
                text.MyQobuzTab + "," + iTagManager.Browse.UserContent.Id,
            });
        }

        #region Favourites

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => iFavouritesManager.WhenFavouritesChange;

        /// <summary>
        /// aCallback runs on the watchable thread once the service has answered, whatever it said.
        /// </summary>
        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // ContinueWith with no options runs after success, failure or cancellation, so the
            // callback is scheduled in every case and never learns the outcome.
            iFavouritesManager.SetFavourited(aMediaDatum, aState).ContinueWith(_ => iThread.Schedule(aCallback));
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.IsFavourited(aMediaDatum);
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.CanFavourite(aMediaDatum);
        }

        #endregion

        #region Playlists

        /// <summary>
        /// The user's own playlists; any track can go in any of them.
        /// </summary>
        public async Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken)
        {
            // The user's playlists come back as a snapshot, which is then read with a chunk size
            // of 50.
            var snapshot = await iClientFactory.PlaylistClient.GetUserPlaylists(null, cancellationToken).ConfigureAwait(false);
            var playlists = await snapshot.ReadChunked(50, cancellationToken).ConfigureAwait(false);
            // ToList builds the datum list once, so enumerating the result does not call the
            // factory again.
            return playlists.Select(p => iDatumFactory.CreatePlaylist(null, p)).ToList();
        }

        /// <summary>
        /// The name comes from the playlist title tag of creationInformation.
        /// </summary>
        public async Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation)
        {
            // If the title tag is missing, the ?. makes the name null, and that null goes to the
            // client.
            var name = creationInformation[iTagManager.Playlist.Title]?.Value;
            var playlist = await iClientFactory.PlaylistClient.CreatePlaylist(name, iCancellationTokenSource.Token).ConfigureAwait(false);
            // Success means the client returned a playlist; when it returns null, the response
            // carries no datum.
            return new PlaylistResponse(playlist != null, playlist == null ? null : iDatumFactory.CreatePlaylist(null, playlist));
        }

        public async Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            var created = await CreatePlaylist(creationInformation).ConfigureAwait(false);
            // A failed creation, or a null or empty item list, returns the creation response
            // unchanged and makes no add call.
            if (!created.Success || itemsToAdd == null || itemsToAdd.Count == 0)
            {
                return created;
            }
            var added = await AddItemsToPlaylist(created.Response, itemsToAdd).ConfigureAwait(false);
            // Success now reflects the add, but Response is the created playlist either way, so a
            // caller can get a playlist back with Success false.
            return new PlaylistResponse(added.Success, created.Response);
        }

        public Task<bool> DeletePlaylist(IMediaDatum playlist)
        {
            // Here the key id goes to the client as text, while add and remove first parse it to a
            // uint through PlaylistId.
            return iClientFactory.PlaylistClient.DeletePlaylist(iDatumFactory.Support.GetKeyId(playlist), iCancellationTokenSource.Token);
        }

        /// <summary>
        /// Items are tracks, named by the track id in their qobuz:// address; they go at the end.
        /// </summary>
        public async Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd)
        {
            // Both ids are worked out before the request is made, so a playlist key that does not
            // parse throws here and nothing is sent.
            var added = await iClientFactory.PlaylistClient.AddTracksToPlaylist(PlaylistId(playlist), TrackIds(itemsToAdd), iCancellationTokenSource.Token).ConfigureAwait(false);
            return new PlaylistResponse(added, playlist);
        }

        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex)
        {
            // Inserting at a position always throws; the message points to the overload that
            // appends.
            throw new NotSupportedException(kNotSupportedByQobuz + ". Use AddItemsToPlaylist(playlist, itemsToAdd) instead.");
        }

        public async Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove)
        {
            var removed = await iClientFactory.PlaylistClient.RemoveTracksFromPlaylist(PlaylistId(playlist), TrackIds(itemsToRemove), iCancellationTokenSource.Token).ConfigureAwait(false);
            return new PlaylistResponse(removed, playlist);
        }

        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation)
        {
            throw new NotSupportedException(kNotSupportedByQobuz);
        }

        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist)
        {
            throw new NotSupportedException(kNotSupportedByQobuz);
        }

        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex)
        {
            throw new NotSupportedException(kNotSupportedByQobuz);
        }

        private uint PlaylistId(IMediaDatum aPlaylist)
        {
            // uint.Parse throws FormatException or OverflowException when the key id is not a
            // whole number within the uint range.
            return uint.Parse(iDatumFactory.Support.GetKeyId(aPlaylist));
        }

        private IReadOnlyList<string> TrackIds(IReadOnlyList<IMediaMetadata> aItems)
        {
            // Each item's audio URI is cut after its first '?' and trackId is read from the rest;
            // with no '?', IndexOf gives -1 and the whole URI is parsed. For example, a URI ending
            // "?trackId=42" yields "42".
            return aItems.Select(i => i[iTagManager.Audio.Uri].Value).Select(u => Lri.ParseQuery(u.Substring(u.IndexOf('?') + 1))["trackId"]).ToList();
        }

        /// <summary>
        /// The outcome of a playlist change, with the playlist it was made to.
        /// </summary>
        private class PlaylistResponse : IPlaylistCreateResponse, IPlaylistAddResponse, IPlaylistRemoveResponse
        {
            public PlaylistResponse(bool aSuccess, IMediaDatum aResponse)
            {
                Success = aSuccess;
                Response = aResponse;
            }

            public bool Success { get; }
            public IMediaDatum Response { get; }
        }

        #endregion

        /// <summary>
        /// Cancels pending requests and disposes the session, and with it the REST API.
        /// </summary>
        public void Dispose()
        {
            // Cancelling first stops requests still running before the objects they use are
            // disposed.
            iCancellationTokenSource.Cancel();
            iFavouritesSubscription.Dispose();
            iFavouritesManager.Dispose();
            iSession.Dispose();
        }
    }
}
