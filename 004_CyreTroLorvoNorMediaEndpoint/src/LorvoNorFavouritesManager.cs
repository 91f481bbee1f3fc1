/*
 * Tracks which radio-station datums are favourites through one collection of channel ids
 * registered with the base class. A datum counts only when the browse-tree support recognises it
 * and types it as a radio station. Its key id is then looked up among the ids last fetched.
 * DoRefreshFavourites reloads the ids from the client and reports the collection's type as updated
 * only when UpdateFavourites says the ids changed.
 */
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
    /// Keeps the user's favourite channels, the only kind of favourite LorvoNor has, in step with
    /// the service. Channel datums of the browse tree can be favourited.
    /// </summary>
    internal class LorvoNorFavouritesManager : FavouritesManagerBase, ILorvoNorFavouritesManager
    {
        /// <summary>
        /// Handed to the base class constructor.
        /// </summary>
        private static readonly TimeSpan kRefreshTimeout = TimeSpan.FromMinutes(3);

        private readonly LorvoNorClient iClient;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly LorvoNorFavouritesCollection iChannels;

        public LorvoNorFavouritesManager(ITagManager aTagManager, LorvoNorClient aClient, IBrowseTreeSupport aBrowseTreeSupport)
            : base(kRefreshTimeout)
        {
            iClient = aClient;
            iBrowseTreeSupport = aBrowseTreeSupport;
            // Keyed by the session's own station tag, which it signals with.
            iChannels = new LorvoNorFavouritesCollection(aTagManager.Radio.Station, aClient, RefreshFavourites);
            // The one collection is registered with the base class; DoRefreshFavourites below
            // updates this same instance.
            RegisterFavourites(iChannels);
        }

        public IEnumerable<string> FavouriteIds => iChannels.FavouriteIds;

        public override bool CanFavourite(IMediaDatum aDatum)
        {
            // A null type means the datum is not a recognised radio station.
            return GetTypeFromDatum(aDatum) != null;
        }

        public override bool IsFavourited(IMediaDatum aDatum)
        {
            // CanFavourite runs first, so the ids are searched only for station datums.
            return CanFavourite(aDatum) && FavouriteIds.Contains(GetIdFromDatum(aDatum));
        }

        protected override ITag GetTypeFromDatum(IMediaDatum aDatum)
        {
            return iBrowseTreeSupport.Supports(aDatum) && iBrowseTreeSupport.GetDatumType(aDatum) == EDatumType.RadioStation
                ? iChannels.Type
                : null;
        }

        protected override string GetIdFromDatum(IMediaDatum aDatum)
        {
            // Repeats the type check, so any datum that is not a station gives a null id.
            return GetTypeFromDatum(aDatum) != null ? iBrowseTreeSupport.GetKeyId(aDatum) : null;
        }

        protected override async Task DoRefreshFavourites(List<ITag> aUpdatedCollections)
        {
            // CancellationToken.None, so disposing the endpoint does not stop a refresh already
            // under way.
            var ids = await iClient.GetFavourites(CancellationToken.None);
            // The type is added only when UpdateFavourites returns true, so an unchanged set
            // reports nothing.
            if (iChannels.UpdateFavourites(ids))
            {
                aUpdatedCollections.Add(iChannels.Type);
            }
        }
    }
}
