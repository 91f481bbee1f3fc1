namespace StreamingService
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CyreTro.MediaEndpoint.Support;
    using CyreTro.Os.App;

    /// <summary>
    ///     A simple handler class that allows a consumer to register favourite handlers
    ///     for various endpoints and request operations with regards to favouriting.
    /// </summary>
    public class MediaEndpointFavouritesManager : IMediaEndpointFavouritesManager
    {
        /// <summary>
        ///     A Dictionary of endpoint IDs to endpoints that are registered with us and
        ///     provide favouriting functionality (ie. implement IMediaEndpointFavourites).
        /// </summary>
        private readonly IDictionary<string, IMediaEndpointFavourites> iRegisteredFavourites;

        /// <summary>
        ///     A Dictionary of endpoint IDs to endpoints that are registered with us.
        /// </summary>
        private readonly IDictionary<string, IProxyMediaEndpoint> iRegisteredEndpoints;

        /// <summary>
        ///     An object to lock against during critical read/write operations.
        /// </summary>
        private readonly object lockObject;

        /// <summary>
        ///     Construct an instance of this class.
        /// </summary>
        public MediaEndpointFavouritesManager()
        {
            // Setup the dictionaries.
            this.iRegisteredFavourites = new Dictionary<string, IMediaEndpointFavourites>();
            // Every registered endpoint is kept by Id, and only those that also implement
            // IMediaEndpointFavourites are kept in the favourites map under the same Id.
            this.iRegisteredEndpoints = new Dictionary<string, IProxyMediaEndpoint>();

            this.lockObject = new object();
        }

        /// <inheritdoc />
        public event EventHandler EventFavouritesChanged;

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposing does not unregister anything. It only asserts that callers have already
            // unregistered every endpoint.
            lock (this.lockObject)
            {
                Do.Assert(this.iRegisteredFavourites.Count() == 0);
                Do.Assert(this.iRegisteredEndpoints.Count() == 0);
                // Make sure everything unregistered before we're destructed.
            }
        }

        /// <summary>
        ///     Indicates whether the supplied endpoint is currently registered with the IMediaEndpointFavouritesHandler or not.
        /// </summary>
        /// <param name="aEndpoint">The endpoint to be checked.</param>
        /// <returns>True if the endpoint is already registered.</returns>
        public bool IsRegistered(IProxyMediaEndpoint aEndpoint)
        {
            lock (this.lockObject)
            {
                // Throws if aEndpoint is null. The lock is re-entrant, so UnRegister can call this
                // while already holding it.
                return this.iRegisteredEndpoints.ContainsKey(aEndpoint.Id);
            }
        }

        /// <summary>
        ///     Registers an endpoint with the IMediaEndpointFavouritesHandler. Endpoints must implement
        ///     IMediaEndpointFavourites in order to participate in favouriting.
        /// </summary>
        /// <param name="aEndpoint">The endpoint to be registered. Must implement IMediaEndpointFavourites</param>
        public void Register(IProxyMediaEndpoint aEndpoint)
        {
            // The change is raised after the lock is released so that handlers which call back
            // into this manager do not run under the lock.
            bool favouriteIsRegistered = false;
            lock (this.lockObject)
            {
                // Register this endpoint.
                this.iRegisteredEndpoints.Add(aEndpoint.Id, aEndpoint);

                if (aEndpoint is IMediaEndpointFavourites)
                {
                    this.iRegisteredFavourites.Add(aEndpoint.Id, aEndpoint as IMediaEndpointFavourites);

                    (aEndpoint as IMediaEndpointFavourites).EventFavouritesChanged += this.OnFavouritesChanged;
                    favouriteIsRegistered = true;
                }
            }

            if (favouriteIsRegistered == true)
            {
                // A newly registered favourites endpoint can change what CanFavourite returns, so
                // subscribers are told even though the endpoint itself raised nothing.
                this.OnFavouritesChanged(this, EventArgs.Empty); // Tell the world that something new registered.
            }
        }

        /// <summary>
        ///     Unregisters the supplied endpoint from use with the IMediaEndpointFavouritesHandler.
        /// </summary>
        /// <param name="aEndpoint">The endpoint to unregister.</param>
        public void UnRegister(IProxyMediaEndpoint aEndpoint)
        {
            bool favouriteWasUnregistered = false;
            lock (this.lockObject)
            {
                // Unregistering an endpoint that was never registered is a caller error and is
                // asserted here.
                Do.Assert(this.IsRegistered(aEndpoint));

                // Unregister this endpoint.
                this.iRegisteredEndpoints.Remove(aEndpoint.Id);

                if (this.iRegisteredFavourites.ContainsKey(aEndpoint.Id))
                {
                    IMediaEndpointFavourites favInterface = this.iRegisteredFavourites[aEndpoint.Id];
                    // Detaching the handler stops an endpoint that has been removed from raising
                    // changes through this manager.
                    favInterface.EventFavouritesChanged -= this.OnFavouritesChanged;

                    this.iRegisteredFavourites.Remove(aEndpoint.Id);

                    favouriteWasUnregistered = true;
                }
            }

            if (favouriteWasUnregistered == true)
            {
                // Notify the world about the change.
                this.OnFavouritesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Indicates whether the supplied media datum may be favourited or not.
        /// </summary>
        /// <param name="aMediaDatum">The media datum to check favouriting availability on.</param>
        /// <returns>True if an endpoint offers favouriting for the media datum; false otherwise.</returns>
        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            lock (this.lockObject)
            {
                // A null datum returns false without searching, unlike IsFavourited and
                // SetFavourited, which pass it on to the endpoints.
                return aMediaDatum != null && this.GetFavourites(aMediaDatum) != null;
            }
        }

        /// <summary>
        ///     Indicates whether the supplied media datum is favourited or not.
        /// </summary>
        /// <param name="aMediaDatum">The media datum to check favourited state on.</param>
        /// <returns>True if an endpoint offers favouriting for the media datum and it is favourited; false otherwise.</returns>
        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            lock (this.lockObject)
            {
                IMediaEndpointFavourites favourites = this.GetFavourites(aMediaDatum);
                if (favourites != null)
                {
                    return favourites.IsFavourited(aMediaDatum);
                }
                return false;
            }
        }

        /// <summary>
        ///     Changes the favourited state of the supplied media datum
        /// </summary>
        /// <param name="aMediaDatum">The media datum to change favourited state on.</param>
        /// <param name="aState">The state to set.</param>
        /// <param name="aCallback">
        ///     A callback method on which to be called when the favourites change is complete. May be null if
        ///     no callback is required.
        /// </param>
        public void SetFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            lock (this.lockObject)
            {
                IMediaEndpointFavourites favourites = this.GetFavourites(aMediaDatum);
                // Setting a favourite for a datum that no endpoint accepts is a caller error. The
                // request goes to the first endpoint that accepts the datum.
                Do.Assert(favourites != null);

                // The endpoint call, and anything it does synchronously, runs while the lock is
                // held.
                favourites.ToggleFavourited(aMediaDatum, aState, aCallback);
            }
        }

        /// <summary>
        ///     Indicates whether the supplied media metadata may be favourited or not.
        /// </summary>
        /// <param name="aMediaMetadata">The media metadata to check favouriting on.</param>
        /// <returns>True if an endpoint offers favouriting for the media metadata; false otherwise.</returns>
        public bool CanFavourite(IMediaMetadata aMediaMetadata)
        {
            return this.CanFavourite(CreateMediaDatum(aMediaMetadata));
        }

        /// <summary>
        ///     Indicates whether the supplied media metadata is favourited or not.
        /// </summary>
        /// <param name="aMediaMetadata">The media metadata to check favourited state on.</param>
        /// <returns>True if an endpoint offers favouriting for the media metadata and it is favourited; false otherwise.</returns>
        public bool IsFavourited(IMediaMetadata aMediaMetadata)
        {
            return this.IsFavourited(CreateMediaDatum(aMediaMetadata));
        }

        /// <summary>
        ///     Changes the favourited state of the supplied media metadata
        /// </summary>
        /// <param name="aMediaMetadata">The media metadata to change favourites on.</param>
        /// <param name="aState">The state to set.</param>
        /// <param name="aCallback">
        ///     A callback method on which to be called when the favourites change is complete. May be null if
        ///     no callback is required.
        /// </param>
        public void SetFavourited(IMediaMetadata aMediaMetadata, bool aState, Action aCallback)
        {
            this.SetFavourited(CreateMediaDatum(aMediaMetadata), aState, aCallback);
        }

        /// <summary>
        ///     Gets an IMediaEndpointFavourites from the registered endpoints known to us that
        ///     is able to handle favouriting for the supplied media datum.
        /// </summary>
        /// <param name="aMediaDatum">The IMediaDatum to be used in finding an endpoint.</param>
        /// <returns>An endpoint to be used in favouriting this media datum if there is one; null otherwise.</returns>
        private IMediaEndpointFavourites GetFavourites(IMediaDatum aMediaDatum)
        {
            lock (this.lockObject)
            {
                // A simple search...
                // It would be possible to create some internal look up table in order to speed things up, 
                // but I suspect this API is probably not called very often - the overhead of locking
                // around a cache could outweigh the performance benefit of doing so?
                foreach (var aFavouritesInterface in this.iRegisteredFavourites.Values)
                {
                    // The first endpoint that accepts the datum wins. Dictionary enumeration order
                    // is not defined, so if several endpoints accept a datum, which one handles it
                    // is not fixed.
                    if (aFavouritesInterface.CanFavourite(aMediaDatum))
                    {
                        return aFavouritesInterface;
                    }
                }

                return null;
            }
        }

        /// <summary>
        ///     Handler for the IMediaEndpointFavouritesHandler's EventFavouritesChanged event.
        /// </summary>
        /// <param name="aSender">The event sender.</param>
        /// <param name="aArgs">The event argument.</param>
        private void OnFavouritesChanged(object aSender, EventArgs aArgs)
        {
            // For endpoint-raised changes the sender is the endpoint itself; for changes raised by
            // registration it is this manager.
            this.EventFavouritesChanged?.Invoke(aSender, aArgs);
        }

        /// <summary>
        /// Metadata that is already a datum is used as it is; otherwise it is wrapped with an empty
        /// string as the second argument.
        /// </summary>
        internal static IMediaDatum CreateMediaDatum(IMediaMetadata aMediaMetdata)
        {
            // If this is already a MediaDatum, then use it. Otherwise, create one
            // out of the MediaMetadata. Arguably we could provide a MediaDatum type
            // to endpoints but it's really part of the API definition and an endpoint
            // could make its own simple MediaDatum - or take one from elsewhere - if 
            // it wanted to. MediaDatum really just holds the tags as supplied by the endpoint
            // in response to a client request.
            return (aMediaMetdata as IMediaDatum)
                   ?? new MediaDatum(aMediaMetdata, String.Empty);
        }
    }
}
