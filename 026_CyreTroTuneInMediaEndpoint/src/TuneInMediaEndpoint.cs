/*
 * Gives the media browser access to the TuneIn directory through a client, datum factory and
 * favourites manager that are passed in ready-made, and passes sign-in details on to that client.
 * Sessions share the client and factory and are created on the watchable thread. Favourite queries
 * and toggles go to the manager, and its change stream is raised again as EventFavouritesChanged.
 * Dispose releases the watcher, then the manager, then the client.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CyreTro.Os.App;
using CyreTro.MediaEndpoint.Support;

namespace CyreTro.TuneIn.MediaEndpoint
{
    /// <summary>
    /// The TuneIn radio directory as a media endpoint: it lists and searches through its sessions,
    /// and keeps favourites as the user's presets.
    /// </summary>
    public class TuneInMediaEndpoint : IStreamingServiceMediaEndpoint, ITuneInEndpoint, IMediaEndpointFavourites
    {
        public const string kId = "tunein";
        public const string kName = "TuneIn";

        private readonly IWatchableThread thread;
        private readonly ITagManager tagManager;
        private readonly TuneInClient client;
        private readonly TuneInMediaDatumFactory factory;
        private readonly ITuneInFavouritesManager favouritesManager;
        private readonly IDisposable favouritesWatcher;

        public TuneInMediaEndpoint(IWatchableThread thread, ITagManager tagManager, TuneInClient client, TuneInMediaDatumFactory factory, ITuneInFavouritesManager favouritesManager)
        {
            this.thread = thread;
            this.tagManager = tagManager;
            this.client = client;
            this.factory = factory;
            this.favouritesManager = favouritesManager;
            // The changed tags passed in are ignored; listeners of the event get only
            // EventArgs.Empty, and the tags themselves come only through WhenFavouritesChange.
            this.favouritesWatcher = favouritesManager.WhenFavouritesChange.Subscribe(aTypes => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Id
        {
            get { return kId; }
        }

        public string Name
        {
            get { return kName; }
        }

        public string ManufacturerName
        {
            get { return kName; }
        }

        public IEnumerable<string> Attributes
        {
            get { return new[] { ProxyMediaEndpointExtensions.kAttributeList, ProxyMediaEndpointExtensions.kAttributeSearch }; }
        }

        /// <summary>
        /// The locale is fixed by the credentials (TuneInCredentials.Locale), so aLocale is not used.
        /// </summary>
        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            // No cancellation token is passed to the session, unlike the TIDAL and Qobuz
            // endpoints.
            thread.Schedule(() => aCallback(new TuneInMediaEndpointSession(thread, tagManager, client, factory)));
        }

        /// <summary>
        /// TuneIn has no tabs.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // An empty array rather than null, so callers that enumerate the result simply get no
            // items.
            aCallback(new string[0]);
        }

        public bool IsAuthenticated
        {
            get { return client.IsAuthenticated; }
        }

        public string Username
        {
            get { return client.Username; }
            set { client.Username = value; }
        }

        /// <summary>
        /// The password only goes to client.Password and cannot be read back through the endpoint.
        /// </summary>
        public string Password
        {
            set { client.Password = value; }
        }

        /// <summary>
        /// Verify takes the password as an argument instead of using the Password set above; the
        /// answer comes from client.VerifyCredentials.
        /// </summary>
        public Task<bool> Verify(string aPassword)
        {
            return client.VerifyCredentials(aPassword);
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange
        {
            get { return favouritesManager.WhenFavouritesChange; }
        }

        /// <summary>
        /// The callback runs on the watchable thread once the service has answered, whatever the
        /// answer.
        /// </summary>
        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // The continuation runs whatever the task's outcome, and a null aCallback is skipped
            // by the ?. operator.
            favouritesManager.ToggleFavourited(aMediaDatum, aState).ContinueWith(t => thread.Schedule(() => aCallback?.Invoke()));
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            return favouritesManager.IsFavourited(aMediaDatum);
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return favouritesManager.CanFavourite(aMediaDatum);
        }

        public void Dispose()
        {
            favouritesWatcher.Dispose();
            favouritesManager.Dispose();
            // The client and manager are passed in, yet Dispose releases them too, so nothing else
            // may use them after the endpoint is disposed.
            client.Dispose();
        }
    }
}
