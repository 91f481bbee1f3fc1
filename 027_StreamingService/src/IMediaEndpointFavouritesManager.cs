using System;
using System.Linq;

using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// Interface declares methods to favourite and unfavourite media endpoint items. 
    /// </summary>
    public interface IMediaEndpointFavouritesManager
    {
        /// <summary>
        /// Method determines if an endpoint is registered with Manager. 
        /// </summary>
        /// <param name="aEndpoint">Endpoint to check.</param>
        /// <returns>True if registered, False otherwise.</returns>
        bool IsRegistered(IProxyMediaEndpoint aEndpoint);

        /// <summary>
        /// Method registers an endpoint with the manager for playlist management.
        /// </summary>
        /// <param name="aEndpoint">Endpoint to register</param>
        void Register(IProxyMediaEndpoint aEndpoint);

        /// <summary>
        /// Method unregisters an endpoint from the manager for playlist management.
        /// </summary>
        /// <param name="aEndpoint">Endpoint to unregister</param>
        void UnRegister(IProxyMediaEndpoint aEndpoint);

        /// <summary>
        /// Method determines if a media datum can be favourited.
        /// </summary>
        /// <param name="aMediaDatum">Datum to check.</param>
        /// <returns>True if can favourite, False otherwise.</returns>
        bool CanFavourite(IMediaDatum aMediaDatum);

        /// <summary>
        /// Method determines if a media datum is currently favourited.
        /// </summary>
        /// <param name="aMediaDatum">Datum to check.</param>
        /// <returns>True if favourited, False otherwise.</returns>
        bool IsFavourited(IMediaDatum aMediaDatum);

        /// <summary>
        /// Method to change favourites state for a media datum.
        /// </summary>
        /// <param name="aMediaDatum">Item to change favourite state.</param>
        /// <param name="aState">The desired favourite state.</param>
        /// <param name="aCallback">Callback invoked upon completion of request.</param>
        void SetFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback);

        /// <summary>
        /// Method determines if a media metadata can be favourited.
        /// </summary>
        /// <param name="aMediaMetadata">Metadata to check.</param>
        /// <returns>True if can favourite, False otherwise.</returns>
        bool CanFavourite(IMediaMetadata aMediaMetadata);

        /// <summary>
        /// Method determines if a media metadata is currently favourited.
        /// </summary>
        /// <param name="aMediaMetadata">Metadata to check.</param>
        /// <returns>True if favourited, False otherwise.</returns>
        bool IsFavourited(IMediaMetadata aMediaMetadata);

        /// <summary>
        /// Method to change favourites staet for a media metadata.
        /// </summary>
        /// <param name="aMediaMetadata">Item to change favourite state.</param>
        /// <param name="aState">The desired favourite state.</param>
        /// <param name="aCallback">Callback invoked upon completion of request.</param>
        void SetFavourited(IMediaMetadata aMediaMetadata, bool aState, Action aCallback);

        /// <summary>
        /// Event a subscriber can listen to regarding a favourites change.
        /// </summary>
        event EventHandler EventFavouritesChanged;
    }
}
