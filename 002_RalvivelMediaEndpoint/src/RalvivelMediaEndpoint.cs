/*
 * Exposes one service as a media endpoint that can open browsing sessions, report and toggle
 * favourites, and edit playlists. The constructor builds one tag manager and one browse-tree
 * support keyed by the endpoint id. It shares them between the datum factory, the favourites
 * manager and every session, so datums a session makes are the ones the favourites code
 * recognises. Favourite queries and all playlist calls are forwarded unchanged to their managers.
 * Only session creation, tab fetching and the favourite-toggle callback are moved onto the
 * watchable thread. Dispose ends the event subscription before disposing the managers it listens
 * to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using meldaTo;

using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Ralvivel.MediaEndpoint
{
    /// <summary>
    /// The media endpoint of one Ralvivel service (Deezer, radio). Its sessions browse and search
    /// the service; favourites and playlists go through the action URLs the service puts on each
    /// item.
    /// </summary>
    public sealed class RalvivelMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites, IMediaEndpointPlaylists
    {
        private readonly IWatchableThread thread;
        private readonly IRalvivelClient client;
        /// <summary>
        /// Created here rather than passed in, and handed to the factory, both managers and every
        /// session, so all of them read and write the same tag objects.
        /// </summary>
        private readonly ITagManager tagManager = new TagManager();
        private readonly RalvivelMediaDatumFactory factory;
        private readonly RalvivelFavouritesManager favourites;
        private readonly RalvivelPlaylistManager playlists;
        private readonly IDisposable favouritesChanged;

        public RalvivelMediaEndpoint(ILog logger, string id, string name, IWatchableThread thread, IRalvivelClient playlistAdapter, ERalvivelEndpointOptions options)
        {
            Id = id;
            Name = name;
            this.thread = thread;
            client = playlistAdapter;
            var browseTreeSupport = new BrowseTreeSupport(id, tagManager);
            // The container-pins flag is read once, here, so the factory keeps whatever the
            // options said at construction.
            factory = new RalvivelMediaDatumFactory(tagManager, client.DeviceId, browseTreeSupport, options.HasFlag(ERalvivelEndpointOptions.DisableContainerPins));
            favourites = new RalvivelFavouritesManager(logger, tagManager, client, browseTreeSupport);
            playlists = new RalvivelPlaylistManager(id, client, tagManager);
            // Kept so Dispose can end it; each change raises EventFavouritesChanged with empty
            // arguments and drops the list of changed tags, which listeners can still get from
            // WhenFavouritesChange. The event is raised on whatever thread the observable emits
            // on, not moved to the watchable thread.
            favouritesChanged = favourites.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Id { get; }
        public string Name { get; }
        public string ManufacturerName => "Ralvivel";
        /// <summary>
        /// List and search are advertised but not tabs, which matches FetchTabs handing back an
        /// empty list.
        /// </summary>
        public IEnumerable<string> Attributes => new[] { ProxyMediaEndpointExtensions.kAttributeList, ProxyMediaEndpointExtensions.kAttributeSearch };

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            // aId and aLocale are not used; every call builds a fresh session, on the watchable
            // thread, over the endpoint's shared client, tag manager and factory. Sessions are not
            // tracked, so disposing the endpoint does not dispose them.
            thread.Schedule(() => aCallback(new RalvivelSession(thread, client, tagManager, factory)));
        }

        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // There are no tabs; the empty list is still delivered through the watchable thread
            // like the session callback.
            thread.Schedule(() => aCallback(Enumerable.Empty<string>()));
        }

        #region IMediaEndpointFavourites
        public event EventHandler EventFavouritesChanged;
        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => favourites.WhenFavouritesChange;
        public bool IsFavourited(IMediaDatum aMediaDatum) => favourites.IsFavourited(aMediaDatum);
        public bool CanFavourite(IMediaDatum aMediaDatum) => favourites.CanFavourite(aMediaDatum);

        /// <summary>
        /// Calls back on the watchable thread once the request is done, whether or not it worked.
        /// </summary>
        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // ContinueWith without options runs for a faulted or cancelled task as well as a
            // completed one, and the callback is then queued on the watchable thread.
            favourites.ToggleFavourited(aMediaDatum, aState).ContinueWith(_ => thread.Schedule(aCallback));
        }
        #endregion

        #region IMediaEndpointPlaylists
        /// <summary>
        /// These members return the manager's tasks directly, so they complete on whatever thread
        /// the manager uses rather than on the watchable thread.
        /// </summary>
        public string ServiceId => playlists.ServiceId;
        public Task<IReadOnlyList<IMediaDatum>> GetAvailablePlaylists(IMediaMetadata itemToAdd, CancellationToken cancellationToken) => playlists.GetAvailablePlaylists(itemToAdd, cancellationToken);
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation) => playlists.CreatePlaylist(creationInformation);
        public Task<IPlaylistCreateResponse> CreatePlaylist(IMediaMetadata creationInformation, IReadOnlyList<IMediaMetadata> itemsToAdd) => playlists.CreatePlaylist(creationInformation, itemsToAdd);
        public Task<IPlaylistModifyResponse> ModifyPlaylistMetadata(IMediaDatum playlist, IMediaMetadata modificationInformation) => playlists.ModifyPlaylistMetadata(playlist, modificationInformation);
        public Task<IPlaylistClearResponse> ClearPlaylist(IMediaDatum playlist) => playlists.ClearPlaylist(playlist);
        public Task<bool> DeletePlaylist(IMediaDatum playlist) => playlists.DeletePlaylist(playlist);
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd) => playlists.AddItemsToPlaylist(playlist, itemsToAdd);
        public Task<IPlaylistAddResponse> AddItemsToPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToAdd, int afterIndex) => playlists.AddItemsToPlaylist(playlist, itemsToAdd, afterIndex);
        public Task<IPlaylistRemoveResponse> RemoveItemsFromPlaylist(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToRemove) => playlists.RemoveItemsFromPlaylist(playlist, itemsToRemove);
        public Task<IPlaylistMoveResponse> MovePlaylistItems(IMediaDatum playlist, IReadOnlyList<IMediaMetadata> itemsToMove, int afterIndex) => playlists.MovePlaylistItems(playlist, itemsToMove, afterIndex);
        #endregion

        public void Dispose()
        {
            // The subscription goes first so no event is raised from a favourites manager that is
            // being torn down; the client is not disposed here.
            favouritesChanged.Dispose();
            favourites.Dispose();
            playlists.Dispose();
        }
    }
}
