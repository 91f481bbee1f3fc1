using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using meldaTo;
using CyreTro.Xen;
using Kazoo.Core.Models;
using cyneLix;
using telreRen;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using Kazoo.Core.Models.Newsfeed;
using CyreTro.Os.App.HttpClients;
using Ralvivel;
using StreamingService;
using Kazoo.Core.Controllers;
using Kazoo.Core.Pins;
using Kazoo.Core.Playlists;

namespace Kazoo.Core
{
    public class Model : IModel
    {
        private readonly ILog iAppLog;

        private readonly ModelStandardTiles iTiles;
        private readonly StandardHouse iHouse;
        private readonly StandardMedia iMedia;
        private IModelStandardMedia iModelMedia;
        private readonly ModelRooms iModelRooms;
        private readonly Action iRefresh;
        private readonly garviZo.Registration iRegistration;
        private readonly MediaEndpointManager iMediaEndpointManager;
        private readonly MediaEndpointFavouritesManager iFavouritesManager;
        private readonly PlaylistManager iPlaylistManager;
        private readonly ITicketFactory iTicketFactory;
        private readonly IModelAutoUpdate iAutoUpdate;
        private readonly PlaylistWriterManager iPlaylistWriterManager;
        private readonly IDisposable iRegistrationDateWatcher;
        private readonly IHttpClientFactory httpClientFactory;
        private readonly StreamingServiceManager streamingServiceManager;
        private readonly garviZo.IRegistrationEndpoint iRegistrationEndpoint;

        private readonly ModelSearch iSearch;

        private readonly Controllers.NavigationController iNavigationController;
        private readonly IDisposable iViewStateSubscription;
        private readonly Core.Models.Newsfeed.ModelNewsfeed iModelNewsfeed;
        private readonly NewsfeedTargets iNewsfeedTargets;
        private readonly ModelFeedOverrides feedOverrides;
        private readonly IDisposable feedOverridesWatcher;
        private readonly Watchable<INewsfeedEndpoint> newsfeedEndpoint;
        private readonly ModelJalleNex modelJalleNex;
        private readonly PinsManager pinsManager;
        private readonly Topology1 jalleNexProductsSource;

        private AppSettings iSettings;
        private readonly ITagManager tagManager;
        private readonly IWatchableThread watchableThread;
        private readonly ISupport support;

        public Model(IWatchableThread watchableThread, ITopologyNetwork topologyNetwork, IFolderWatcherManager folderWatcherManager,
                     IWatchableUnordered<ITopologyRoom> topologyRooms, ISupport support, IHttpClientFactory httpClientFactory, string aName, Version aVersion, 
                     IFileSystem aFileSystem, ISystemInfo aSystemInfo, Logger aLog, Core.AppSettings aSettings, Action aRefresh, ModelFeedOverrides feedOverrides)
        {
            this.watchableThread = watchableThread;
            this.tagManager = topologyNetwork.TagManager;
            this.support = support;
            iAppLog = aLog.AppLog;
            iSettings = aSettings;
            iRefresh = aRefresh;
            this.httpClientFactory = httpClientFactory;
            this.feedOverrides = feedOverrides;

            iTicketFactory = MvvmCross.Platform.Mvx.Resolve<ITicketFactory>();
            var viewStateStorage = new ViewStateStorage(iAppLog, aFileSystem);
            iNavigationController = new NavigationController(viewStateStorage.Load(), iAppLog, watchableThread, iSettings);
            iViewStateSubscription = iNavigationController.ViewState
                .Throttle(TimeSpan.FromMilliseconds(1000))
                .Subscribe(viewStateStorage.Save);

            UnavailableMediaDatum.Instance = new UnavailableMediaDatum(topologyNetwork.TagManager);

            iMediaEndpointManager = new MediaEndpointManager(watchableThread);
            iFavouritesManager = new MediaEndpointFavouritesManager();

            string playlistsFolder = aFileSystem.Combine("Data", "peldevio.co.uk.kazoo", "Playlists");
            iPlaylistManager = new PlaylistManager(watchableThread, topologyNetwork.TagManager, folderWatcherManager, aFileSystem, playlistsFolder, iAppLog);

            iHouse = new StandardHouse(topologyNetwork, topologyRooms, iAppLog);

            if (MvvmCross.Platform.Mvx.CanResolve<garviZo.IRegistrationEndpoint>()) {
                iRegistrationEndpoint = MvvmCross.Platform.Mvx.Resolve<garviZo.IRegistrationEndpoint>();
            }
            else {
                iRegistrationEndpoint = new garviZo.RegistrationEndpointPeldevio(
                    aName,
                    String.Format("{0}.{1}.{2}", aVersion.Major, aVersion.Minor, aVersion.Build),
                    aSystemInfo.Platform.ToString(),
                    feedOverrides.FeedOverrides.Value.RegistrationServiceEndpoint,
                    feedOverrides.FeedOverrides.Value.RegistrationServiceRegisterEndpoint,
                    Log
                    );
            }
            iRegistration = new garviZo.Registration(iHouse, iRegistrationEndpoint, iSettings.NextRegistrationContactDate, false, iSettings.InstallId, iAppLog);
            iRegistrationDateWatcher = iRegistration.NextContact.CreateWatcher(nextRegistrationContactDate => iSettings.NextRegistrationContactDate = nextRegistrationContactDate);

            iMedia = new StandardMedia(topologyNetwork, iAppLog);
            iModelMedia = new ModelStandardMedia(topologyNetwork, iSettings, iMediaEndpointManager, iMedia);

            iModelRooms = new ModelRooms(topologyNetwork, iHouse, iAppLog, iSettings);

            var localisedTextProvider = MvvmCross.Platform.Mvx.Resolve<ILocalisedTextProvider>();

            var credentials = new StreamingService.StreamingServiceCredentials(
                topologyNetwork,
                new StreamingServiceSettingsWrapper(iSettings));
            System.Action<string, IProxyMediaEndpoint> addMep = (id, mep) => {
                WatchableThread.Schedule(() => {
                    iFavouritesManager.Register(mep);
                    iMediaEndpointManager.Register(id, mep);
                });
            };
            System.Action<string, IProxyMediaEndpoint> removeMep = (id, mep) => {
                WatchableThread.Assert();
                if (iFavouritesManager.IsRegistered(mep)) {
                    iFavouritesManager.UnRegister(mep);
                }
                iMediaEndpointManager.UnRegister(id);
            };
            var appVersion = MvvmCross.Platform.Mvx.Resolve<CyreTro.Xen.IAssemblyInfo>().Version;
            var ralvivelDeviceDescription = new RalvivelDeviceDescription(
                Settings.InstallId,
                "Example Kazoo",
                $"{appVersion.Major}.{appVersion.Minor}.{appVersion.Build}",
                new[] { localisedTextProvider.Language });

            streamingServiceManager = new StreamingServiceManager(
                iAppLog, 
                topologyNetwork,
                localisedTextProvider,
                httpClientFactory, 
                Settings.VerboseLogging, 
                Room,
                addMep, 
                removeMep,
                credentials,
                Settings.SecureSettings,
                ralvivelDeviceDescription);

            pinsManager = new PinsManager(topologyNetwork, iAppLog, iModelRooms.Room);

            iTiles = new ModelStandardTiles(
                topologyNetwork,
                Tidal,
                Qobuz,
                TuneIn,
                LorvoNor,
                Deezer,
                RalvivelRadio,
                iHouse,
                iPlaylistManager,
                iModelMedia,
                iModelRooms.Room,
                topologyNetwork.TagManager,
                iSettings,
                iAppLog,
                pinsManager
                );

            iSearch = new ModelSearch(watchableThread, iTiles);

#if !DONTHAVEAUTOUPDATE
            iAutoUpdate = MvvmCross.Platform.Mvx.Resolve<IModelAutoUpdate>();
#endif
  
            iMediaEndpointManager.Register("playlists", iPlaylistManager.MediaEndpoint);

            iPlaylistWriterManager = new PlaylistWriterManager(topologyNetwork, topologyNetwork.TagManager, iAppLog);

            iNewsfeedTargets = new NewsfeedTargets(topologyNetwork, iHouse, aSystemInfo, iAppLog);
            newsfeedEndpoint = new Watchable<INewsfeedEndpoint>(topologyNetwork, "NewsfeedEndpoint", 
                                                                        new NewsfeedEndpoint(feedOverrides.FeedOverrides.Value.NewsfeedEndpoint, httpClientFactory));
            iModelNewsfeed = new Core.Models.Newsfeed.ModelNewsfeed(topologyNetwork, iNewsfeedTargets, newsfeedEndpoint, 
                                                                    new NewsfeedStorage(iSettings), TimeSpan.FromDays(1), 
                                                                    TimeSpan.FromSeconds(30), iAppLog);

            feedOverridesWatcher = feedOverrides.FeedOverrides.CreateWatcher(feed => {
                newsfeedEndpoint.Update(new NewsfeedEndpoint(feed.NewsfeedEndpoint, httpClientFactory));
                (iRegistrationEndpoint as garviZo.RegistrationEndpointPeldevio)
                    ?.SetEndpoints(feed.RegistrationServiceEndpoint, feed.RegistrationServiceRegisterEndpoint);
            });

            jalleNexProductsSource = new Topology1(topologyNetwork, iAppLog);
            modelJalleNex = new ModelJalleNex(topologyNetwork, httpClientFactory,
                                            jalleNexProductsSource.Products, feedOverrides.FeedOverrides, iAppLog);
        }

        public void Dispose() {
            pinsManager.Dispose();
            modelJalleNex.Dispose();
            jalleNexProductsSource.Dispose();
            feedOverridesWatcher.Dispose();

            iModelNewsfeed.Dispose();
            newsfeedEndpoint.Dispose();
            iNewsfeedTargets.Dispose();

            iViewStateSubscription.Dispose();
            iNavigationController.Dispose();

            iRegistrationDateWatcher.Dispose();
            iSearch.Dispose();
            iTiles.Dispose();
            iPlaylistManager.Dispose();

            iRegistration.Dispose();

            iModelMedia.Dispose();
            iMedia.Dispose();

            streamingServiceManager.Dispose();

            iMediaEndpointManager.Dispose();

            iPlaylistWriterManager.Dispose();

            iFavouritesManager.Dispose();

            iModelRooms.Dispose();

            iHouse.Dispose();
        }

        public IWatchable<IEnumerable<ISubnet>> Subnets { get { return support.MediaNetwork.Subnets; } }
        public IStandardTiles Tiles { get { return iTiles; } }
        public IWatchable<IModelRoom> Room { get { return iModelRooms.Room; } }
        public IStandardHouse House { get { return iHouse; } }
        public IStandardMedia StandardMedia { get { return iMedia; } }
        public IModelStandardMedia Media { get { return iModelMedia; } set { iModelMedia = value; } }
        public IMediaEndpointManager MediaEndpointManager { get { return iMediaEndpointManager; } }

        public IMediaEndpointFavouritesManager FavouritesManager { get { return iFavouritesManager; } }

        public IPlaylistManager PlaylistManager { get { return iPlaylistManager; } }

        public garviZo.IRegistrationEndpoint RegistrationEndpoint { get { return iRegistrationEndpoint; } }

        public StreamingService.IStreamingService Tidal => streamingServiceManager.Tidal;
        public StreamingService.IStreamingService Qobuz => streamingServiceManager.Qobuz;
        public StreamingService.IStreamingService TuneIn => streamingServiceManager.TuneIn;
        public StreamingService.IStreamingService LorvoNor => streamingServiceManager.LorvoNor;
        public StreamingService.IStreamingService Deezer => streamingServiceManager.Deezer;
        public StreamingService.IStreamingService RalvivelRadio => streamingServiceManager.RalvivelRadio;
        public ITagManager TagManager { get { return tagManager; } }
        public ILog Log { get { return iAppLog; } }
        public IWatchableThread WatchableThread { get { return watchableThread; } }

        public garviZo.IRegistration Registration { get { return iRegistration; } }

        public Core.Models.Newsfeed.IModelNewsfeed Newsfeed { get { return iModelNewsfeed; } }

        public IPlaylistWriterManager PlaylistWriterManager { get { return iPlaylistWriterManager; } }

        public IModelSearch Search { get { return iSearch; } }

        public Core.AppSettings Settings { get { return iSettings; } }

        public void Track(string aId, IDictionary<string, string> aData) {
            support.Track(aId, aData);
        }

        public void Track(string aId, string aKey, string aValue) {
            support.Track(aId, aKey, aValue);
        }

        public void Report(Exception aException, Dictionary<string, string> aData)
        {
            support.Report(aException, aData);
        }

        public void Refresh() {
            iRefresh();
        }

        public ITicketFactory TicketFactory { get { return iTicketFactory; } }

        public IModelAutoUpdate AutoUpdate { get { return iAutoUpdate; } }

        public INavigationController NavigationController { get { return iNavigationController; } }

        public IWatchable<IFeedOverrides> FeedOverrides { get { return feedOverrides.FeedOverrides; } }

        public IModelJalleNex JalleNex => modelJalleNex;

        public IPinsManager PinsManager => pinsManager;
    }

    public static class ModelExtensions {
        public static StreamingService.IStreamingService GetStreamingServiceFor(this IModel model, string serviceId) {
            switch (serviceId) {
                case "tidal":
                case "tidalhifi.com":
                case "TIDAL":
                    return model.Tidal;
                case "qobuz":
                case "qobuz.com":
                case "Qobuz":
                    return model.Qobuz;
                case "tunein":
                case "tunein.com":
                case "TuneIn":
                    return model.TuneIn;
                case "lorvonor":
                case "lorvonor.com":
                case "LorvoNor":
                    return model.LorvoNor;
                case "deezer.com":
                case "Deezer":
                    return model.Deezer;
                case "ralvivel.radio":
                case "ralvivel Radio":
                    return model.RalvivelRadio;
                default:
                    throw new Exception("Service not found.");
            }
        }
    }
}
