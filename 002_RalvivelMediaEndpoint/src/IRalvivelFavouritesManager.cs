/*
 * Declares a contract for media data favourites: checking eligibility and status, setting status
 * asynchronously, and observing changes as sequences of tags.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace Ralvivel.MediaEndpoint
{
    public interface IRalvivelFavouritesManager
    {
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }

        bool CanFavourite(IMediaDatum datum);
        bool IsFavourited(IMediaDatum datum);
        Task ToggleFavourited(IMediaDatum datum, bool shouldFavourite);
    }
}
