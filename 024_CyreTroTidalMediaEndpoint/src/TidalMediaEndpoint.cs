/*
 * Gives the media browser access to TIDAL through one client passed in: it schedules new browse
 * sessions, lists five tabs, and hands favourite queries and changes to a favourites manager. The
 * constructor builds a datum factory and a favourites manager that share one BrowseTreeSupport,
 * and every session gets the same client, manager, factory and cancellation token. Dispose cancels
 * that token, then releases the subscription, the manager, the client and finally the token source
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using meldaTo;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;

namespace CyreTro.Tidal.MediaEndpoint
{
    /// <summary>
    /// The TIDAL media endpoint: browsing sessions over one logged-in client, its tabs, and the
    /// account's favourites.
    /// </summary>
    public class TidalMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites
    {
        internal const string kId = "tidal";

        private readonly ITagManager tagManager;
        private readonly IWatchableThread thread;
        private readonly Func<string[], ILocalisation> localisation;
        private readonly ILog log;
        private readonly TidalClient client;
        private readonly TidalMediaDatumFactory datumFactory;
        private readonly TidalFavouritesManager favouritesManager;
        private readonly CancellationTokenSource cancellationTokenSource;
        private readonly IDisposable favouritesSubscription;

        public TidalMediaEndpoint(ITagManager tagManager, IWatchableThread thread, Func<string[], ILocalisation> localisation, ILog log,
            TidalClient client, TidalSessionOptions options)
        {
            this.tagManager = tagManager;
            this.thread = thread;
            this.localisation = localisation;
            this.log = log;
            this.client = client;
            cancellationTokenSource = new CancellationTokenSource();
            var browseTreeSupport = new BrowseTreeSupport(kId, tagManager);
            // The datum factory gets a lambda rather than the current UserId, so client.UserId is
            // read each time the factory calls it, not once here.
            datumFactory = new TidalMediaDatumFactory(tagManager, browseTreeSupport, options, () => client.UserId);
            favouritesManager = new TidalFavouritesManager(log, client, browseTreeSupport, cancellationTokenSource);
            // Every change the manager reports raises EventFavouritesChanged with empty arguments;
            // the subscription is kept for Dispose.
            favouritesSubscription = favouritesManager.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Id => kId;

        public string Name => "TIDAL";

        public string ManufacturerName => "TIDAL";

        /// <summary>
        /// Unlike the Qobuz and TuneIn endpoints, this one also declares the tabs attribute.
        /// </summary>
        public IEnumerable<string> Attributes => new[] { ProxyMediaEndpointExtensions.kAttributeList, ProxyMediaEndpointExtensions.kAttributeSearch, ProxyMediaEndpointExtensions.kAttributeTabs };

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            // Session construction runs inside the scheduled action, on the watchable thread.
            thread.Schedule(() => aCallback(new TidalMediaEndpointSession(tagManager, thread, client, localisation(aLocale),
                cancellationTokenSource.Token, favouritesManager, log, datumFactory)));
        }

        /// <summary>
        /// Calls back at once, as callers read the tabs straight after this returns.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            var text = localisation(aLocale);
            // Each tab is "label,tag id"; the Genre and Playlist tabs use the audio genre and
            // playlist category tags rather than browse tags.
            aCallback(new[]
            {
                text.WhatsNewTab + "," + tagManager.Browse.Featured.Id,
                text.TidalRisingTab + "," + tagManager.Browse.Rising.Id,
                text.GenreTab + "," + tagManager.Audio.Genre.Id,
                text.PlaylistTab + "," + tagManager.Playlist.PlaylistCategory.Id,
                text.MyTidalTab + "," + tagManager.Browse.Favourites.Id,
            });
        }

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => favouritesManager.WhenFavouritesChange;

        /// <summary>
        /// Calls back on the watchable thread once the service has answered.
        /// </summary>
        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // ContinueWith with no options runs after success, failure or cancellation, so
            // aCallback is scheduled in every case and never sees the outcome.
            favouritesManager.SetFavourited(aMediaDatum, aState).ContinueWith(_ => thread.Schedule(aCallback));
        }

        public bool IsFavourited(IMediaDatum aMediaDatum) => favouritesManager.IsFavourited(aMediaDatum);

        public bool CanFavourite(IMediaDatum aMediaDatum) => favouritesManager.CanFavourite(aMediaDatum);

        public void Dispose()
        {
            cancellationTokenSource.Cancel();
            favouritesSubscription.Dispose();
            favouritesManager.Dispose();
            client.Dispose();
            // The token source is disposed last, after everything that held its token has been
            // released.
            cancellationTokenSource.Dispose();
        }
    }
}
