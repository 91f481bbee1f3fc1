using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// The user's TuneIn favourites, kept by the service as presets.
    /// </summary>
    public interface ITuneInFavouritesManager : IDisposable
    {
        /// <summary>
        /// Emits the type tags of the datum whose preset state was changed.
        /// </summary>
        IObservable<IEnumerable<ITag>> WhenFavouritesChange { get; }
        bool CanFavourite(IMediaDatum aDatum);
        bool IsFavourited(IMediaDatum aDatum);
        Task ToggleFavourited(IMediaDatum aDatum, bool aState);
    }
}
