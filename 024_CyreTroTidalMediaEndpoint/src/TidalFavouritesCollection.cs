/*
 * Keeps a local copy of the account's favourite ids for one media kind and forwards add and remove
 * requests for that kind to TidalClient. The abstract base holds the id list, the tag that
 * identifies the kind and a refresh callback; the four subclasses only choose the tag and the
 * client calls. The id list is replaced wholesale through UpdateFavourites, which reports whether
 * the set changed, while add and remove calls go straight to the service and leave the local list
 * alone. Each instance owns its own CancellationTokenSource, whose token is passed to every client
 * call and cancelled on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyreTro.Os.App;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Os;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.Tidal.MediaEndpoint
{
    internal abstract class TidalFavouritesCollection : IFavouritesCollection, IDisposable
    {
        /// <summary>
        /// Shared by all instances; the subclass constructors read the tag for their kind from it
        /// before the base constructor runs.
        /// </summary>
        protected static readonly ITagManager tagManager = new TagManager();

        protected readonly TidalClient client;
        protected readonly CancellationTokenSource cancellationTokenSource;

        private Action<bool> refreshCallback;
        private IEnumerable<string> favourites;

        public TidalFavouritesCollection(ITag type, TidalClient client, Action<bool> refreshCallback)
        {
            Type = type;
            this.client = client;
            this.refreshCallback = refreshCallback;

            // Starts empty rather than null so that FavouriteIds and the Except calls in
            // UpdateFavourites work before the first refresh.
            this.favourites = new string[0];

            this.cancellationTokenSource = new CancellationTokenSource();
        }

        public ITag Type { get; }

        public IEnumerable<string> FavouriteIds { get => favourites; }

        public abstract Task<bool> AddFavourite(string id);

        /// <summary>
        /// Wraps the current local list in a completed task; the service is not contacted.
        /// </summary>
        public Task<IEnumerable<string>> GetFavourites() => Task.FromResult(FavouriteIds);

        public abstract Task<bool> RemoveFavourite(string id);

        /// <summary>
        /// Dispose clears this callback, so Refresh is only usable before disposal.
        /// </summary>
        public void Refresh(bool forced) => refreshCallback(forced);

        public bool UpdateFavourites(IEnumerable<string> newFavourites)
        {
            // Both differences are materialised with ToArray before favourites is reassigned;
            // Except is deferred, so without this the comparison would run against the new list.
            // Except compares distinct values, so order and duplicates are not a change: old
            // {"1","2"} against new {"2","1","1"} gives no adds or removes and returns false,
            // while new {"2","3"} gives add {"3"} and remove {"1"} and returns true.
            var itemsToAdd = newFavourites.Except(FavouriteIds).ToArray();
            var itemsToRemove = FavouriteIds.Except(newFavourites).ToArray();

            // The caller's sequence object itself is stored, and this happens even when nothing
            // changed.
            favourites = newFavourites;

            // If anything has changed return true
            return itemsToAdd.Any() || itemsToRemove.Any();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool dispoing)
        {
            // Cancelling before disposing the source stops any add or remove still waiting on its
            // token; the id list is then reset to empty.
            if(dispoing == true)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();

                this.favourites = new string[0];
                this.refreshCallback = null;
            }
        }
    }

    internal class AlbumFavourites : TidalFavouritesCollection
    {
        public AlbumFavourites(TidalClient client, Action<bool> refreshCallback)
            : base(tagManager.Audio.Album, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            // uint.Parse throws on a non-numeric or negative id before any request starts, so that
            // exception comes from this call itself rather than from the returned task.
            var albumId = uint.Parse(id);
            return client.AddUserFavouriteAlbum(albumId, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            var albumId = uint.Parse(id);
            return client.DeleteUserFavouriteAlbum(albumId, cancellationTokenSource.Token);
        }
    }

    internal class ArtistFavourites : TidalFavouritesCollection
    {
        public ArtistFavourites(TidalClient client, Action<bool> refreshCallback)
            : base(tagManager.Audio.Artist, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            var artistId = uint.Parse(id);
            return client.AddUserFavouriteArtist(artistId, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            var artistId = uint.Parse(id);
            return client.DeleteUserFavouriteArtist(artistId, cancellationTokenSource.Token);
        }
    }

    internal class TrackFavourites : TidalFavouritesCollection
    {
        public TrackFavourites(TidalClient client, Action<bool> refreshCallback)
            : base(tagManager.Audio.Track, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            var trackId = uint.Parse(id);
            return client.AddUserFavouriteTrack(trackId, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            var trackId = uint.Parse(id);
            return client.DeleteUserFavouriteTrack(trackId, cancellationTokenSource.Token);
        }
    }

    internal class PlaylistFavourites : TidalFavouritesCollection
    {
        public PlaylistFavourites(TidalClient client, Action<bool> refreshCallback)
            : base(tagManager.Playlist.Playlist, client, refreshCallback)
        {
        }

        /// <summary>
        /// Playlist ids go to the client as strings with no numeric parse, unlike the other three
        /// kinds.
        /// </summary>
        public override Task<bool> AddFavourite(string id) => client.AddUserFavouritePlaylist(id, cancellationTokenSource.Token);

        public override Task<bool> RemoveFavourite(string id) => client.DeleteUserFavouritePlaylist(id, cancellationTokenSource.Token);
    }
}
