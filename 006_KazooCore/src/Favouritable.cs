/*
 * Wraps one media item's favourite state. IsFavourited asks the endpoint on every read and
 * SetFavourited asks it to change. EventChanged fires on any endpoint favourites change and again
 * when the toggle callback runs. The constructor subscribes to the endpoint and Dispose
 * unsubscribes, so Dispose must be called to release that subscription.
 */
using System;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class Favouritable : IFavouritable, IDisposable
    {
        readonly IMediaEndpointFavourites iMediaEndpointFavourites;
        readonly IMediaDatum iMediaDatum;

        public event EventHandler EventChanged;

        public Favouritable(IMediaEndpointFavourites aMediaEndpointFavourites, IMediaDatum aValue)
        {
            iMediaEndpointFavourites = aMediaEndpointFavourites;
            iMediaDatum = aValue;

            iMediaEndpointFavourites.EventFavouritesChanged += OnFavouritesChanged;
        }

        public void Dispose()
        {
            iMediaEndpointFavourites.EventFavouritesChanged -= OnFavouritesChanged;
        }

        public void SetFavourited(bool aState)
        {
            iMediaEndpointFavourites.ToggleFavourited(iMediaDatum, aState, () =>{ OnFavouritesChanged(this, EventArgs.Empty); });
        }

        public bool IsFavourited
        {
            get { return iMediaEndpointFavourites.IsFavourited(iMediaDatum); }
        }

        void OnFavouritesChanged(object sender, EventArgs e)
        {
            // Copying the handler keeps it from being removed between the null check and the call.
            var handler = EventChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
