using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// The ids of the user's favourite channels; adds and removes go to the service, and a refresh
    /// goes through the manager that owns the collection.
    /// </summary>
    internal class LorvoNorFavouritesCollection : IFavouritesCollection
    {
        private readonly LorvoNorClient iClient;
        private readonly Func<bool, Task<bool>> iRefresh;
        private IEnumerable<string> iFavouriteIds;

        public LorvoNorFavouritesCollection(ITag aType, LorvoNorClient aClient, Func<bool, Task<bool>> aRefresh)
        {
            Type = aType;
            iClient = aClient;
            iRefresh = aRefresh;
            iFavouriteIds = new string[0];
        }

        public ITag Type { get; }

        public IEnumerable<string> FavouriteIds => iFavouriteIds;

        public Task<bool> AddFavourite(string aId)
        {
            return iClient.AddUserFavouriteChannel(aId, CancellationToken.None);
        }

        public Task<bool> RemoveFavourite(string aId)
        {
            return iClient.DeleteUserFavouriteChannel(aId, CancellationToken.None);
        }

        public void Refresh(bool aForced)
        {
            iRefresh(aForced);
        }

        /// <summary>
        /// Returns true when the set of ids changed, whatever their order.
        /// </summary>
        public bool UpdateFavourites(IEnumerable<string> aFavourites)
        {
            var ids = aFavourites.ToList();
            var changed = !new HashSet<string>(ids).SetEquals(iFavouriteIds);
            iFavouriteIds = ids;
            return changed;
        }

        public void Dispose()
        {
        }
    }
}
