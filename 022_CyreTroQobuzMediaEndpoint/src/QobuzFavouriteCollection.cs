/*
 * Keeps an in-memory list of favourite ids for one item type and maps adding and removing onto the
 * matching QobuzFavouriteClient calls for albums, artists, playlists or tracks. The list is not
 * fetched here. Refresh calls a callback supplied by the owner, which fetches the ids and passes
 * them back through UpdateFavourites, and when the callback reports a change the collection raises
 * OnFavouritesChanged with its type tag. Adding and removing only call the service and leave the
 * local list alone, so it changes on the next update. Dispose cancels the token shared by those
 * calls and drops both the list and the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using CyreTro.Qobuz.Client;

namespace CyreTro.Qobuz.MediaEndpoint
{
    internal abstract class QobuzFavouritesCollection : IFavouritesCollection, IDisposable
    {
        /// <summary>
        /// This tag manager is static because the subclasses pick their type tag in the
        /// base-constructor call, where instance members cannot be used.
        /// </summary>
        protected static readonly ITagManager tagManager = new TagManager();

        protected readonly QobuzFavouriteClient client;
        protected readonly CancellationTokenSource cancellationTokenSource;

        private Func<bool, Task<bool>> refreshCallback;
        private IEnumerable<string> favourites;

        public QobuzFavouritesCollection(
            ITag type,
            QobuzFavouriteClient client,
            Func<bool, Task<bool>> refreshCallback)
        {
            Type = type;
            this.client = client;
            this.refreshCallback = refreshCallback;

            // Starting with an empty array keeps FavouriteIds non-null, so lookups and the diff in
            // UpdateFavourites work before the first refresh.
            favourites = new string[] { };

            cancellationTokenSource = new CancellationTokenSource();
        }

        public ITag Type { get; }
        public IEnumerable<string> FavouriteIds => favourites;

        public event FavouritesChangedEventHandler OnFavouritesChanged;

        public Task<IEnumerable<string>> GetFavourites()
        {
            // Returns the cached ids as they stand and does not contact the service.
            return Task.FromResult(FavouriteIds);
        }

        public abstract Task<bool> AddFavourite(string id);

        public void Refresh(bool forced)
        {
            // The forced flag is only passed on to the owner's callback. The callbacks in
            // QobuzFavouritesManager ignore it.
            var updateFavouritesTask = refreshCallback(forced);

            // A faulted or cancelled refresh raises nothing, and its exception is not looked at
            // here. Only a completed refresh that returned true raises the event.
            updateFavouritesTask.ContinueWith(t =>
            {
                var updated = t.Result;

                if (updated)
                {
                    OnFavouritesChanged?.Invoke(Type);
                }
            }, TaskContinuationOptions.OnlyOnRanToCompletion);
        }

        public bool UpdateFavourites(IEnumerable<string> newFavourites)
        {
            // Both differences are computed against the old list before it is replaced. For
            // example, old {a,b} and new {b,c} give added {c} and removed {a}, so the result is
            // true. The same ids in a different order, or with repeats, give two empty differences
            // and false.
            var addedFavourites = newFavourites.Except(FavouriteIds).ToArray();
            var removedFavourites = FavouriteIds.Except(newFavourites).ToArray();

            // The given sequence itself is stored, not a copy, so a caller that changes it later
            // changes FavouriteIds too.
            favourites = newFavourites;

            return addedFavourites.Any() || removedFavourites.Any();
        }

        public abstract Task<bool> RemoveFavourite(string id);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cancelling here reaches every add and remove call, because they all take this
                // source's token.
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
                favourites = new string[] { };
                // With the callback cleared, Refresh must not be called after Dispose.
                refreshCallback = null;
            }
        }
    }

    /// <summary>
    /// Each subclass fixes its type tag and forwards add and remove to the matching client call.
    /// The bool the client returns is passed back to the caller unchanged.
    /// </summary>
    internal class AlbumFavourites : QobuzFavouritesCollection
    {
        public AlbumFavourites(QobuzFavouriteClient client, Func<bool, Task<bool>> refreshCallback)
            : base (tagManager.Audio.Album, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            return client.AddUserFavouriteAlbum(id, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            return client.DeleteUserFavouriteAlbum(id, cancellationTokenSource.Token);
        }
    }

    internal class ArtistFavourites : QobuzFavouritesCollection
    {
        public ArtistFavourites(QobuzFavouriteClient client, Func<bool, Task<bool>> refreshCallback)
            : base (tagManager.Audio.Artist, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            return client.AddUserFavouriteArtist(id, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            return client.DeleteUserFavouriteArtist(id, cancellationTokenSource.Token);
        }
    }

    internal class PlaylistFavourites : QobuzFavouritesCollection
    {
        public PlaylistFavourites(QobuzFavouriteClient client, Func<bool, Task<bool>> refreshCallback)
            : base(tagManager.Audio.Playlist, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            return client.AddUserFavouritePlaylist(id, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            return client.DeleteUserFavouritePlaylist(id, cancellationTokenSource.Token);
        }
    }

    internal class TrackFavourites : QobuzFavouritesCollection
    {
        public TrackFavourites(QobuzFavouriteClient client, Func<bool, Task<bool>> refreshCallback)
            : base(tagManager.Audio.Track, client, refreshCallback)
        {
        }

        public override Task<bool> AddFavourite(string id)
        {
            return client.AddUserFavouriteTrack(id, cancellationTokenSource.Token);
        }

        public override Task<bool> RemoveFavourite(string id)
        {
            return client.DeleteUserFavouriteTrack(id, cancellationTokenSource.Token);
        }
    }
}
