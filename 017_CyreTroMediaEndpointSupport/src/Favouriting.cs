/*
 * Declares the favouriting contracts: an endpoint-facing view with synchronous queries and a
 * callback-based toggle, a per-tag collection of favourite ids, a manager that spans several tag
 * types and reports changes as an observable of the affected tags, and an authentication surface
 * for services that need a login before favouriting.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CyreTro.Os.App;
using System;
using System.Reactive.Subjects;

namespace CyreTro.MediaEndpoint.Support
{
    public interface IMediaEndpointFavourites
    {
        event EventHandler EventFavouritesChanged;
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }
        /// <summary>
        /// Completion is reported through aCallback rather than through a returned task.
        /// </summary>
        void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback);
        bool IsFavourited(IMediaDatum aMediaDatum);
        bool CanFavourite(IMediaDatum aMediaDatum);
    }

    public interface IFavouritesCollection : IDisposable
    {
        ITag Type { get; }
        IEnumerable<string> FavouriteIds { get; }
        Task<bool> AddFavourite(string id);
        Task<bool> RemoveFavourite(string id);
        void Refresh(bool forced);
        /// <summary>
        /// Unlike Refresh, this takes the new id list directly and returns a bool.
        /// </summary>
        bool UpdateFavourites(IEnumerable<string> newFavourites);
    }

    public interface IFavouritesManager : IDisposable
    {
        IEnumerable<ITag> SupportedFavouriteTypes { get; }
        Task<IEnumerable<string>> GetFavourites(ITag type);
        void Signal(ITag type);
        void Signal(ITag type, bool forceRefresh);
        Task<bool> SetFavourited(IMediaDatum datum, bool isFavourited);
        bool IsFavourited(IMediaDatum datum);
        bool CanFavourite(IMediaDatum datum);
        Task<bool> IsFavouritedAsync(IMediaDatum datum);
        Task<bool> CanFavouriteAsync(IMediaDatum datum);
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }
    }

    public interface IFavouritingRequiresAuthenticationEndpoint
    {
        bool IsAuthenticated { get; }
        string Username { get; set; }
        /// <summary>
        /// Password is write-only here; it can be set but not read back through this interface.
        /// </summary>
        string Password { set; }

        Task<bool> Verify(string password);
    }
}
