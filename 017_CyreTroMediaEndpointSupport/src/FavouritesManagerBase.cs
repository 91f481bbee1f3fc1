/*
 * Base for favourites managers that keep one IFavouritesCollection per tag type. It routes get,
 * set and signal requests to the matching collection and publishes changed tag sets on an
 * observable. Subclasses map a datum to its type and ID and do the actual refresh.
 * RefreshFavourites throttles those refreshes by a timeout and allows one at a time. Successful
 * set calls also mark MediaDatum instances with a Favourited tag.
 */
using CyreTro.Os.App;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;

namespace CyreTro.MediaEndpoint.Support
{
    public abstract class FavouritesManagerBase : IFavouritesManager, IDisposable
    {
        /// <summary>
        /// Emits the set of tags whose favourites changed; completed refreshes and
        /// OnFavouritesChanged both push to it.
        /// </summary>
        private readonly Subject<IEnumerable<ITag>> favouritesChangedObservable;
        private readonly TimeSpan refreshTimeout;

        protected readonly ITagManager tagManager;
        protected readonly Dictionary<ITag, IFavouritesCollection> collections;

        /// <summary>
        /// Guards refreshInProgress so that only one DoRefreshFavourites runs at a time.
        /// </summary>
        private Object lockObject;
        private bool refreshInProgress;
        private DateTime lastRefreshed;

        protected abstract ITag GetTypeFromDatum(IMediaDatum datum);
        protected abstract string GetIdFromDatum(IMediaDatum datum);
        public abstract bool IsFavourited(IMediaDatum datum);
        public abstract bool CanFavourite(IMediaDatum datum);
        protected abstract Task DoRefreshFavourites(List<ITag> updatedCollections);

        public FavouritesManagerBase(TimeSpan refreshTimeout)
        {
            this.refreshTimeout = refreshTimeout;

            this.tagManager = new TagManager();
            this.collections = new Dictionary<ITag, IFavouritesCollection>();
            this.favouritesChangedObservable = new Subject<IEnumerable<ITag>>();

            this.lockObject = new Object();
            this.refreshInProgress = false;
            // MinValue makes the first RefreshFavourites call always pass the timeout check.
            this.lastRefreshed = DateTime.MinValue;
        }

        public IEnumerable<ITag> SupportedFavouriteTypes => this.collections.Keys;
        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => this.favouritesChangedObservable;

        public void RegisterFavourites(IFavouritesCollection collection)
        {
            this.RegisterFavourites(new IFavouritesCollection[] { collection });
        }

        public void RegisterFavourites(IEnumerable<IFavouritesCollection> collections)
        {
            foreach (var collection in collections)
            {
                // Dictionary.Add throws if a collection with the same Type is already registered.
                this.collections.Add(collection.Type, collection);
            }
        }

        public virtual Task<IEnumerable<string>> GetFavourites(ITag type)
        {
            if (collections.ContainsKey(type))
            {
                return Task.FromResult<IEnumerable<string>>(collections[type].FavouriteIds);
            }
            else
            {
                throw new InvalidOperationException("FavouritesManager attempted to get the favourites for: " + type.ToString() + ", but contains not collection for that type.");
            }
        }

        public void Signal(ITag type)
        {
            this.Signal(type, false);
        }

        public void Signal(ITag type, bool forcedRefresh)
        {
            // Refresh the corresponding type only
            if (collections.ContainsKey(type))
            {
                // Delegates to the collection's own Refresh; an unregistered type throws.
                collections[type].Refresh(forcedRefresh);
            }
            else
            {
                throw new InvalidOperationException("FavouritesManager attempted to signal the favourites for: " + type.ToString() + ", but contains not collection for that type.");
            }
        }

        /// <summary>
        /// For an unregistered type no collection is called and the result is false. For a
        /// registered type, the collection adds or removes the ID.
        /// </summary>
        public virtual Task<bool> SetFavourited(IMediaDatum datum, bool shouldFavourite)
        {
            var type = this.GetTypeFromDatum(datum);;
            var datumId = this.GetIdFromDatum(datum);

            var result = Task.FromResult<bool>(false);
            if ( collections.ContainsKey( type ))
            {
                if (shouldFavourite == true)
                {
                    result = collections[type].AddFavourite(datumId);
                }
                else
                {
                    result = collections[type].RemoveFavourite(datumId);
                }
            }

            // After the add/remove, the collection is refreshed with force. A faulted add/remove
            // makes t.Result throw, so the returned task faults too.
            return result.ContinueWith(t =>
            {
                // Trigger a favourites changed notification for everyone.
                if (collections.ContainsKey(type))
                {
                    collections[type].Refresh(true);
                }

                // Set favourite state on datum if it's a media datum
                if (t.Result == true)
                {
                    // The datum is tagged only when the collection reported success.
                    this.SetFavouriteState(datum, shouldFavourite);
                }

                return t.Result;
            });
        }

        public virtual Task<bool> IsFavouritedAsync(IMediaDatum datum)
        {
            return Task.FromResult<bool>(this.IsFavourited(datum));
        }

        public virtual Task<bool> CanFavouriteAsync(IMediaDatum datum)
        {
            return Task.FromResult<bool>(this.CanFavourite(datum));
        }

        /// <summary>
        /// Called by base manager to trigger a favourites changed event for the given tag.
        /// </summary>
        /// <param name="collectionChanged"></param>
        protected void OnFavouritesChanged(ITag collectionChanged)
        {
            this.OnFavouritesChanged(new ITag[] { collectionChanged });
        }

        protected void OnFavouritesChanged(IEnumerable<ITag> collectionsChanged)
        {
            this.favouritesChangedObservable.OnNext(collectionsChanged);
        }

        /// <summary>
        /// Refreshes the favourites collections if the refresh timeout has elapsed or a refresh is forced.
        /// </summary>
        protected Task<bool> RefreshFavourites(bool forcedRefresh)
        {
            var refreshedTags = new List<ITag>();

            // Minutes are compared as doubles. With a 5-minute timeout, a refresh 6 minutes ago
            // passes (6 > 5), and a forced refresh always passes.
            if ((DateTime.Now - lastRefreshed).TotalMinutes > refreshTimeout.TotalMinutes | forcedRefresh)
            {
                lock (lockObject)
                {
                    if (refreshInProgress == false)
                    {
                        refreshInProgress = true;
                    }
                    else
                    {
                        // Another refresh is already running, so this call returns false without
                        // starting work.
                        return Task.FromResult<bool>(false);
                    }
                }

                // The timestamp is set when the refresh starts, not when it completes.
                this.lastRefreshed = DateTime.Now;

                // DoRefreshFavourites adds the tags it updated to refreshedTags. The continuation
                // then clears the in-progress flag and publishes those tags if there are any.
                this.DoRefreshFavourites(refreshedTags).ContinueWith(_ =>
                {
                    lock (lockObject)
                    {
                        refreshInProgress = false;
                    }

                    if (refreshedTags.Any())
                    {
                        this.OnFavouritesChanged(refreshedTags);
                    }
                });

                // True means a refresh was started; the returned task does not wait for it to
                // finish.
                return Task.FromResult<bool>(true);
            }
            else
            {
                return Task.FromResult<bool>(false);
            }
        }

        /// <summary>
        /// Sets favourited state on known datum implementations so downstream consumers do not have to check/call favouritesmanager.
        /// </summary>
        /// <param name="datum"></param>
        /// <param name="isFavourited"></param>
        private void SetFavouriteState(IMediaDatum datum, bool isFavourited)
        {
            // Other IMediaDatum implementations are left unchanged.
            if (datum is MediaDatum)
            {
                ((MediaDatum)datum).Add(this.tagManager.Audio.Favourited, isFavourited.ToString(), false);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes every registered collection, empties the map and disposes the change subject.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var collection in collections.Values)
                {
                    collection.Dispose();
                }

                collections.Clear();
                this.favouritesChangedObservable.Dispose();
            }
        }
    }
}
