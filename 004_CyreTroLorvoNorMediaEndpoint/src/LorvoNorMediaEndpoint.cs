/*
 * Presents the radio service as a media endpoint with list and tab support and channel favourites.
 * The constructor builds one browse-tree support keyed by kId and shares it with the datum
 * factory, the favourites manager and every session. That way the datums sessions make are the
 * ones the favourites manager recognises. Sessions get a token from the endpoint's cancellation
 * source. Dispose cancels that source before tearing down the favourites watcher, the manager and
 * the client, which the endpoint disposes itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyreTro.MediaEndpoint.Support;
using CyreTro.Os.App;
using meldaTo;

namespace CyreTro.LorvoNor.MediaEndpoint
{
    /// <summary>
    /// The LorvoNor radio endpoint for one signed-in user: sessions list the categories and the
    /// favourite channels (its two tabs), and channels can be favourited.
    /// </summary>
    internal class LorvoNorMediaEndpoint : IStreamingServiceMediaEndpoint, IMediaEndpointFavourites
    {
        /// <summary>
        /// Also the key of the browse-tree support, so datums made here carry this id.
        /// </summary>
        public const string kId = "lorvonor.com";
        private const string kName = "LorvoNor";

        private readonly ITagManager iTagManager;
        private readonly IWatchableThread iWatchableThread;
        private readonly LorvoNorClient iClient;
        private readonly Func<string[], ILocalisation> iLocalisation;
        private readonly ILog iLog;
        private readonly LorvoNorMediaDatumFactory iFactory;
        private readonly IBrowseTreeSupport iBrowseTreeSupport;
        private readonly LorvoNorFavouritesManager iFavouritesManager;
        private readonly CancellationTokenSource iCancellationTokenSource;
        private readonly IDisposable iFavouritesWatcher;

        public LorvoNorMediaEndpoint(ITagManager aTagManager, IWatchableThread aWatchableThread, LorvoNorClient aClient, Func<string[], ILocalisation> aLocalisation, ILog aLog)
        {
            iTagManager = aTagManager;
            iWatchableThread = aWatchableThread;
            iClient = aClient;
            iLocalisation = aLocalisation;
            iLog = aLog;
            iBrowseTreeSupport = new BrowseTreeSupport(kId, aTagManager);
            iFactory = new LorvoNorMediaDatumFactory(aTagManager, iBrowseTreeSupport, aClient.ArtworkServer);
            iFavouritesManager = new LorvoNorFavouritesManager(aTagManager, aClient, iBrowseTreeSupport);
            iCancellationTokenSource = new CancellationTokenSource();
            // EventFavouritesChanged is raised on whatever thread the observable emits on, with
            // the changed tags dropped.
            iFavouritesWatcher = iFavouritesManager.WhenFavouritesChange.Subscribe(_ => EventFavouritesChanged?.Invoke(this, EventArgs.Empty));
        }

        public string Id => kId;

        public string Name => kName;

        public string ManufacturerName => kName;

        /// <summary>
        /// List and tabs are advertised but not search.
        /// </summary>
        public IEnumerable<string> Attributes => new[] { ProxyMediaEndpointExtensions.kAttributeList, ProxyMediaEndpointExtensions.kAttributeTabs };

        public event EventHandler EventFavouritesChanged;

        public IObservable<IEnumerable<ITag>> WhenFavouritesChange => iFavouritesManager.WhenFavouritesChange;

        public void CreateSession(string aId, Action<IMediaEndpointSession> aCallback, params string[] aLocale)
        {
            // The session is handed back synchronously on the calling thread; a localisation is
            // made per session from aLocale, and aId is not used.
            aCallback(new LorvoNorMediaEndpointSession(iTagManager, iWatchableThread, iClient, iLocalisation(aLocale), iCancellationTokenSource.Token,
                iFavouritesManager, iLog, iFactory, iBrowseTreeSupport));
        }

        /// <summary>
        /// Tabs are "label,tag id": the categories and the favourite channels.
        /// </summary>
        public void FetchTabs(Action<IEnumerable<string>> aCallback, params string[] aLocale)
        {
            // The labels are fixed text, not passed through the localisation; the categories tab
            // uses the featured tag's id.
            aCallback(new[] { "Categories," + iTagManager.Browse.Featured.Id, "Favourites," + iTagManager.Browse.Favourites.Id });
        }

        /// <summary>
        /// The callback runs on the watchable thread once the service has answered.
        /// </summary>
        public void ToggleFavourited(IMediaDatum aMediaDatum, bool aState, Action aCallback)
        {
            // Faults are logged, and the callback runs whatever the outcome, so the caller cannot
            // tell from it whether the change took effect.
            iFavouritesManager.SetFavourited(aMediaDatum, aState).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    iLog.With(nameof(LorvoNorMediaEndpoint), nameof(ToggleFavourited)).Write("Failed to change a favourite channel", t.Exception.GetBaseException());
                }
                // A null callback is allowed.
                iWatchableThread.Schedule(() => aCallback?.Invoke());
            });
        }

        public bool IsFavourited(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.IsFavourited(aMediaDatum);
        }

        public bool CanFavourite(IMediaDatum aMediaDatum)
        {
            return iFavouritesManager.CanFavourite(aMediaDatum);
        }

        public void Dispose()
        {
            // Session tokens are cancelled first, and the client is disposed last because the
            // favourites manager uses it until its own disposal.
            iCancellationTokenSource.Cancel();
            iFavouritesWatcher.Dispose();
            iFavouritesManager.Dispose();
            iClient.Dispose();
        }
    }
}
