/*
 * Builds and owns the app's object graph in two phases. The constructor sets up logging, persisted
 * settings, analytics switches, crash reporting and the notification manager. Init then builds
 * support services, a chain of device topologies, injectors, auto-update, the model, the redux
 * store and the device-update managers, registering many of them in the Mvx container. The model's
 * latest view state is cached so that crash reports and tickets can include it. Suspend and Resume
 * forward to the topology network and support on the watchable thread, and Dispose tears the graph
 * down, outer layers before the ones they wrap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;

using Newtonsoft.Json;

using meldaTo;
using CyreTro.Net.ControlPoint;
using CyreTro.Net.ControlPoint.Proxies;
using CyreTro.Net.Core;
using CyreTro.Os;
using CyreTro.Os.App;
using CyreTro.Os.Support;
using CyreTro.Xen;
using Core.Common.Notifications;
using Core.Common.Notifications.Store;
using quariNia;
using evtaFen;
using Core.Common.Configuration;
using Core.Common.Configuration.DeviceUpdates;
using Core.Common.Configuration.Exakt;
using Core.Common.Redux;
using Kazoo.Core.Configuration.DeviceUpdates.ViewModels;
using Kazoo.Core.Redux;
using Redux;
using System.Reactive.Disposables;
using teldaBex.DeviceUpdates;

namespace Kazoo.Core
{
    public class Application : MvxApplication, IDisposable
    {
        public Application(AppInitParams aInitParams)
        {
            iInitParams = aInitParams;
            iThread = aInitParams.WatchableThread;
            iEnableMocking = aInitParams.EnableMocking;
            iDisposableServices = new List<IDisposable>();
            analytics = aInitParams.Analytics;

            Mvx.RegisterType<IMvxJsonConverter, Helpers.KazooMvxJsonConverter>();

            Mvx.RegisterSingleton(new FeatureToggles());

            // The logger comes first because the settings store, AppSettings, feed overrides and
            // crash report below all take its AppLog.
            iLogger = new Logger(iInitParams.FileSystem);
            Mvx.RegisterSingleton<meldaTo.ILog>(iLogger.AppLog);
            iEvtaFen = new evtaFen.Settings(aInitParams.FileSystem, iLogger.AppLog, 250);
            // The injected factory wraps the file-backed evtaFen settings, and the result backs
            // AppSettings, so the order of these three lines matters.
            iPeldevioSecureSettings = iInitParams.SecureSettingsFactory(iEvtaFen);
            iSettings = new AppSettings(iInitParams.WatchableThread, iLogger.AppLog, iPeldevioSecureSettings);

            feedOverrides = new Models.ModelFeedOverrides(iThread, iLogger.AppLog, iSettings);

            // Analytics is seeded from the stored value, then the watcher keeps it in step; the
            // inequality check skips writing a value that has not changed.
            analytics.Enabled = iSettings.SendAnonymousStatistics;
            iSendAnonymousStatisticsWatcher = iSettings.Subscribe(() => iSettings.SendAnonymousStatistics, value =>
            {
                if (analytics.Enabled != value)
                {
                    analytics.Enabled = value;
                }
            });

            // The crash-sending flag follows the same seed-then-watch pattern as the statistics
            // flag above.
            analytics.SendCrashes = iSettings.SendCrashReports;
            iSendCrashReportsWatcher = iSettings.Subscribe(() => iSettings.SendCrashReports,
            value =>
            {
                if (analytics.SendCrashes != value)
                {
                    analytics.SendCrashes = value;
                }
            });

            // Migration runs before the crash report is built, so the InstallId, Email and user
            // names read there come from the migrated settings.
            new SettingsMigrationV1(iSettings, iLogger.AppLog, aInitParams.SystemInfo, aInitParams.FileSystem, aInitParams.Environment.UserDataPath).Migrate();

            iLogger.AppLog.Write("Application.Init({0})", iEnableMocking);

            var version = aInitParams.AssemblyInfo.Version;
            var formattedVersion = string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
            iCrashReport = new CrashReport(iSettings.InstallId,    // instanceID
                                            iSettings.Email,        // Alias
                                            string.Format("{0} {1}", iSettings.UserForename, iSettings.UserSurname),   // user name
                                            aInitParams.AssemblyInfo.Product,        // product
                                            formattedVersion,  // version
                                            new CrashReportSettings(iSettings),    // settings persistence
                                            iLogger.AppLog,          // logger
                                            () => iLogger.AppLogText,   // log text
                                            aInitParams.AssemblyInfo.ReleaseQuality, aInitParams.NetworkInfo, aInitParams.SystemInfo, aInitParams.FileSystem, aInitParams.ExceptionFormatter, aInitParams.CryptographyUtilities, aInitParams.FrameworkRuntime);
            // Adds an HTTP destination for crash reports, sent through the injected client
            // factory.
            iCrashReport.AddPeldevioService(iInitParams.HttpClientFactory, "https://appreporting.vendor.example/api/report");
            // The delegate is evaluated when a report is built, so the net log, settings JSON and
            // view state are read at that moment. viewstate is empty until Init has subscribed and
            // the model has published a state.
            iCrashReport.AdditionalLogs = () => new Dictionary<string, string>()
            {
                {"ohnet", iLogger.NetLogText },
                {"settings", iSettings.ToJson },
                {"viewstate", GetCurrentViewState() }
            };

            // Uses the same InstallId as the crash report, so both identify the install the same
            // way.
            analytics.Initialise(iSettings.InstallId);

            var notificationManager = new Common.Notifications.NotificationManager(iLogger.AppLog);
            Mvx.RegisterSingleton<INotificationManager>(notificationManager);
            // Added to the composite, so it is disposed at the start of Dispose together with the
            // managers that Init adds.
            disposables.Add(notificationManager);
        }

        public void Dispose()
        {
            // The composite goes first: it holds the notification, Volkano, update and Exakt
            // managers and the refresh timer, which sit on top of the topologies disposed below.
            disposables.Dispose();

            foreach (Injector injector in iInjectors)
            {
                injector.Dispose();
            }
            iInjectors.Clear();
            foreach (IDisposable service in iDisposableServices)
            {
                service.Dispose();
            }

            // Topologies are disposed from Topology6 down to the network layer, the reverse of
            // their construction in Init, since each one wraps the one below it.
            topology6?.Dispose();
            topology5?.Dispose();
            topology4?.Dispose();
            topology3?.Dispose();
            topology2?.Dispose();
            topology1?.Dispose();
            topologyNetwork?.Dispose();
            iModel?.Dispose();
            iSupport.Dispose();
            iSendAnonymousStatisticsWatcher.Dispose();
            iSendCrashReportsWatcher.Dispose();
            iEvtaFen.Dispose();

            // Nulled after disposal, so a repeated Dispose does not dispose the subscription
            // again.
            if (iObserverViewState != null)
            {
                iObserverViewState.Dispose();
                iObserverViewState = null;
            }

            ticketFactory.Dispose();
            feedOverrides.Dispose();
        }

        /// <summary>
        /// Returns the serialised latest view state, or an empty string when none has been received
        /// yet.
        /// </summary>
        string GetCurrentViewState()
        {
            // Copied to a local because the view state is replaced from the model thread while a
            // lanrerio may read it.
            var lastState = iCurrentViewState;
            string serialised = string.Empty;
            if (lastState != null)
            {
                serialised = lastState.Serialise();
            }

            return serialised;
        }

        public void Init()
        {
            // KazooSupport is built first because the topologies, the model, the store and the
            // Volkano managers all take it.
            iSupport = new KazooSupport(iThread, iSettings, iLogger, iInitParams.AssemblyInfo.Version, iInitParams.SystemInfo, iInitParams.FileSystem, iInitParams.HttpFrameworkFactory, iInitParams.HttpWatchdogFactory, iInitParams.TcpServerFactory, iInitParams.Environment.UserDataPath,
                                             iInitParams.Environment.AppPath, analytics);

            // Each topology layer takes the one below it, and the model later consumes Topology6's
            // Rooms. The network layer also receives kMaxCacheEntries (3000).
            topologyNetwork = new TopologyNetwork(iThread, kMaxCacheEntries, iSupport);
            topology1 = new Topology1(topologyNetwork, iSupport);
            topology2 = new Topology2(topology1, iSupport);
            topology3 = new Topology3(topology2, iSupport);
            topology4 = new Topology4(topology3, iSupport);
            topology5 = new Topology5(topology4, iSupport);
            topology6 = new Topology6(topology5, iSupport);

            // Injectors are added only outside mocking mode. With mocking the list stays empty, so
            // the refresh action below does nothing.
            iInjectors = new List<Injector>();
            if (!iEnableMocking)
            {
                iInjectors.Add(new InjectorProduct(topologyNetwork.Add, topologyNetwork.Remove, iLogger.AppLog));
                iInjectors.Add(new InjectorContentDirectory(topologyNetwork.Add, topologyNetwork.Remove, iLogger.AppLog));
            }

            IModelAutoUpdate autoUpdate = null;
            if (iEnableMocking)
            {
                // In mocking mode the mock server, on its default port, supplies the auto-update,
                // the ticket factory and the registration endpoint, and it is disposed with the
                // other services.
                var mockServer = new Mocking.MockingServer(iThread, topologyNetwork, iInitParams.HttpFrameworkFactory, iLogger.AppLog, Mocking.MockingServer.kDefaultPort);
                autoUpdate = mockServer.AutoUpdate;
                ticketFactory = mockServer.TicketFactory;

                iDisposableServices.Add(mockServer);
                Mvx.RegisterSingleton<garviZo.IRegistrationEndpoint>(mockServer.RegistrationEndpoint);
            }
            else
            {
                EReleaseQuality releaseQuality = iInitParams.AssemblyInfo.ReleaseQuality;

                // The raw updater reads the "kazoo" default feed. ModelAutoUpdate wraps it with
                // the settings and feed overrides, and the updater is started only after that
                // wrapper exists.
                var autoUpdateInternal = new ohAutoUpdate.AutoUpdate(iInitParams.FileSystem, 
                                                                iLogger.AppLog, 
                                                                iInitParams.SystemInfo, 
                                                                iInitParams.FrameworkRuntime,
                                                                iInitParams.HttpUtility,
                                                                iInitParams.AssemblyInfo.ReleaseQuality,
                                                                iInitParams.AssemblyInfo.Version, 
                                                                iInitParams.AssemblyInfo.Product, 
                                                                ohAutoUpdate.AutoUpdate.DefaultFeedLocation("kazoo"),
                                                                releaseQuality);

                autoUpdate = new ModelAutoUpdate(iThread, iSettings, feedOverrides.FeedOverrides, autoUpdateInternal, iInitParams.AssemblyInfo.ReleaseQuality, iInitParams.SystemInfo.Platform);

                autoUpdateInternal.Start();

                // Both objects are disposed in list order by Dispose, the wrapper before the
                // updater it wraps.
                iDisposableServices.Add(autoUpdate as IDisposable);
                iDisposableServices.Add(autoUpdateInternal);

                // The diagnostics delegate quotes both parts with JsonConvert.ToString, so they
                // are embedded as JSON strings rather than nested objects. For example, settings
                // {"a":1} and an empty view state give {"Settings":"{\"a\":1}","ViewState":""}.
                ticketFactory = new TicketFactory(feedOverrides.FeedOverrides, iLogger, iSettings, iThread, iInitParams.FrameworkRuntime, iInitParams.AssemblyInfo.ReleaseQuality, iInitParams.AssemblyInfo.Product, iInitParams.AssemblyInfo.Version,
                    () => string.Format("{{\"Settings\":{0},\"ViewState\":{1}}}", JsonConvert.ToString(iSettings.ToJson), JsonConvert.ToString(GetCurrentViewState())),
                    iInitParams.NetworkInfo, iInitParams.SystemInfo);
            }

            // Both are registered whichever branch ran, so consumers resolve the same interfaces
            // with or without mocking.
            Mvx.RegisterSingleton(autoUpdate);
            Mvx.RegisterSingleton(ticketFactory);

            // Refreshes every injector with false. The same action is handed to the model and to
            // the device-list refresh timer.
            Action refresh = () =>
            {
                foreach (Injector injector in iInjectors)
                {
                    injector.Refresh(false);
                }
            };

            Mvx.RegisterSingleton<IAssemblyInfo>(iInitParams.AssemblyInfo);

            // The model is built through the topology network's Execute. The registration below
            // reads iModel, so the action must have run by the time Execute returns.
            topologyNetwork.Execute(() =>
            {
                iModel = new Model(iThread, topologyNetwork, 
                                   iSupport.FolderWatcherManager, topology6.Rooms, 
                                   iSupport, iInitParams.HttpClientFactory, 
                                   iInitParams.AssemblyInfo.Product, iInitParams.AssemblyInfo.Version, iInitParams.FileSystem, 
                                   iInitParams.SystemInfo, iLogger, iSettings, refresh, feedOverrides);

                // Keeps only the latest view state, which crash reports and tickets serialise
                // through GetCurrentViewState.
                iObserverViewState = iModel.NavigationController.ViewState.Subscribe(state => iCurrentViewState = state);
            });

            Mvx.RegisterSingleton<IWatchableThread>(iThread);

            Mvx.RegisterSingleton<IModel>(iModel);

            // iSupport is passed in as the store's log. The notification manager registered by the
            // constructor is resolved here and is also given to DeviceUpdateManager.
            var store = ConstructAndConfigureStore(iSupport, Mvx.Resolve<INotificationManager>());

            var injectorVolkanoFactory = new InjectorVolkanoFactory((onAdd, onRemove, log) => new InjectorVolkano(onAdd, onRemove, log));

            // The Volkano topology sits on the network layer and creates its injectors through the
            // factory built just above.
            var topologyVolkano = new TopologyVolkano(iSupport, iThread, topologyNetwork, injectorVolkanoFactory);

            disposables.Add(topologyVolkano);

            // One device watcher is shared by the update manager and the Exakt manager, and both
            // also share the same store.
            var deviceWatcher = new UpdatableDeviceWatcher(iSupport, iThread, topologyVolkano);

            disposables.Add(deviceWatcher);

            // NavigateToUpdatesView is passed as the callback, so the manager can open the
            // device-update tab.
            var deviceUpdateManager = new DeviceUpdateManager(
                deviceWatcher,
                iThread,
                iSupport,
                store,
                Mvx.Resolve<CyreTro.Os.App.ILocalisedTextProvider>(),
                Mvx.Resolve<INotificationManager>(),
                NavigateToUpdatesView);

            disposables.Add(deviceUpdateManager);

            Mvx.RegisterSingleton<IDeviceUpdateManager>(deviceUpdateManager);

            var exaktManager = new global::Core.Common.Configuration.Exakt.ExaktManager(deviceWatcher, iThread, iSupport, store);

            disposables.Add(exaktManager);

            // Runs last because it needs the store and the Volkano topology built above; on the
            // watchable thread, since the host's setup may call Init from another thread.
            iThread.Execute(() => ConfigureDeviceListRefreshing(store, topologyVolkano, refresh));
        }

        /// <summary>
        /// When device updates become available, existing RefreshableServiceLists are refreshed in the hope that the first call
        /// returns a result without error, or on a later refresh. Previously these lists ran on their own, which would likely be
        /// before the update worker had been able to do its thing. We see 500 errors in logs where this occurs.
        /// 
        /// When devices are missing, or offline, refreshes of existing lists should also occur. These devices will be seen as missing
        /// by the topology, and thus the MediaServerManager inside Core will not add them to its list. We therefore trigger
        /// a refresh of all RefreshingServiceLists to pick up these missing items. If they have come back, it will be
        /// good, otherwise we will receive the same list. In most cases this missing receiver will be software based, mediaservers,
        /// or receivers which do not run an update worker. Another use case here is when a user has power cycled all of their devices.
        /// </summary>
        /// <param name="store">The redux store</param>
        /// <param name="refreshDeviceLists">An action to refresh lists</param>
        void ConfigureDeviceListRefreshing(IStore<AppState> store, ITopologyVolkano topologyVolkano, Action refreshDeviceLists)
        {
            // Its HasMissingDevices stream is combined below with the update flag.
            var missingDeviceManager = new MissingDeviceManager(iThread, topologyVolkano);
            // True while any device reports an available update; DistinctUntilChanged stops
            // the timer being restarted on every unrelated store change.
            var deviceUpdatesAvailable = store.Select(state => state.DeviceUpdates.Devices.Values.Any(x => x.UpdateCheckStatus == EUpdateCheckStatus.UpdateAvailable))
                .DistinctUntilChanged();
            
            // CombineLatest emits only after both sources have produced a value, and then on every
            // change of either one. For example, no updates plus one missing device gives true.
            var deviceUpdatesAvailableOr = deviceUpdatesAvailable.CombineLatest(missingDeviceManager.HasMissingDevices, (itm1, itm2) => itm1 || itm2);

            // The timer receives the combined flag, a 30 second period and the refresh action. It
            // is disposed along with the missing-device manager through the composite.
            var timer = new RepeatTimer(deviceUpdatesAvailableOr, TimeSpan.FromSeconds(30), refreshDeviceLists);

            disposables.Add(timer);
            disposables.Add(missingDeviceManager);
        }

        /// <summary>
        /// Opens the settings view and selects its device-update tab. All navigation runs on the
        /// model's watchable thread.
        /// </summary>
        void NavigateToUpdatesView()
        {
            var model = Mvx.Resolve<IModel>();
            model.WatchableThread.Schedule(() =>
            {
                // The settings view is shown only if it is not already showing, so a second copy
                // is never pushed. The wait below runs in both cases.
                if (!model.NavigationController.IsShowing("__Settings__"))
                {
                    var parameters = new Models.NavigationParameters()
                    {
                        Id = "__Settings__",
                        ParentId = KazooViewModel.kViewModelId
                    };

                    model.NavigationController.ShowViewModel<SettingsTabbedViewModel, Models.NavigationParameters>(parameters);
                }

                // The continuation runs only when the wait completes normally, so a faulted or
                // cancelled wait does nothing, and a null view model is ignored.
                model.NavigationController.WaitForViewModel<SettingsTabbedViewModel>("__Settings__").ContinueWith(t =>
                {
                    var settingsVm = t.Result;

                    if (settingsVm != null)
                    {
                        // The continuation may run off the watchable thread, so selecting the tab
                        // is scheduled back onto it.
                        model.WatchableThread.Schedule(() =>
                        {
                            // Single requires exactly one tab that implements
                            // IDeviceUpdateViewModel; with none or several it throws.
                            settingsVm.Select(settingsVm.Tabs.Single(tab => tab is IDeviceUpdateViewModel));
                        });
                    }
                },
                TaskContinuationOptions.OnlyOnRanToCompletion);
            });
        }

        public void Start()
        {
            // Makes KazooViewModel the first view model shown when the app starts.
            RegisterAppStart<KazooViewModel>();
        }

        public void AddLogAppender(meldaTo.ILogAppender aAppender)
        {
            iLogger.AddAppender(aAppender);
        }

        public void AddNetLogAppender(meldaTo.ILogAppender aAppender)
        {
            iLogger.AddNetLogAppender(aAppender);
        }

        /// <summary>
        /// The log is flushed before the crash-report setting is checked, so the file holds the
        /// latest entries even when nothing is sent.
        /// </summary>
        public void ReportException(Exception ex)
        {
            // Ensure app log is flushed to disk, regardless of whether the lanrerio
            // is sent or not.
            iLogger.FlushFileAppenders();

            if (iSettings.SendCrashReports)
            {
                // Both reports go out only while SendCrashReports is on, and the crash report is
                // sent before the analytics report.
                ReportPeldevioException(ex);
                ReportInsightsException(ex);
            }
        }

        private void ReportPeldevioException(Exception ex)
        {
            // Failures are caught and logged, so a failing send neither stops the analytics report
            // nor escapes from the exception handler.
            try
            {
                iCrashReport.ReportException(ex);
            }
            catch (Exception e)
            {
                iLogger.AppLog.Write("Could not send lanrerio to Vendor: " + ex + ", reason: " + e);
            }
        }

        private void ReportInsightsException(Exception ex)
        {
            // Missing log texts become empty strings, so the attachment values are never null.
            var attach = new Dictionary<string, string>
            {
                {"ohnet", iLogger.NetLogText ?? string.Empty},
                {"app", iLogger.AppLogText ?? string.Empty},
                {"settings", iSettings.ToJson},
            };
            analytics.ReportException(ex, attach);
        }

        public void Suspend()
        {
            // Both calls run on the watchable thread, the network layer before support. Resume
            // uses the same order.
            iThread.Execute(() =>
            {
                topologyNetwork.Suspend();
                iSupport.Suspend();
            });
        }

        public void Resume()
        {
            iThread.Execute(() =>
            {
                topologyNetwork.Resume();
                iSupport.Resume();
            });
        }

        /// <summary>
        /// Configure the main redux store, inject it into the IoC
        /// </summary>
        IStore<AppState> ConstructAndConfigureStore(meldaTo.ILog log, INotificationManager notificationManager)
        {
            // The notification middleware is appended after the app's own middleware.
            var middleware = AppMiddleware.Create();
            middleware.Add(new NotificationMiddleware<AppState>(notificationManager).Dispatch);

            // The store starts from an empty AppState and uses AppReducer's root reducer, which
            // receives the log passed in.
            var store = new Store<AppState>(new Reducer<AppState>(AppReducer.Create(log).RootReducer), new AppState(), middleware.ToArray());

            Mvx.RegisterSingleton<IStore<AppState>>(store);

            // Self register against IStore (no generics) as some existing consumers need this
            Mvx.RegisterSingleton<IStore>(store);

            // PrepareForStartup is dispatched before the store is returned, so everything built
            // after this in Init sees the post-startup state.
            store.Dispatch(new PrepareForStartup());

            return store;
        }

        readonly bool iEnableMocking;
        readonly AppInitParams iInitParams;
        readonly IAnalyticsSupport analytics;
        /// <summary>
        /// Assigned in Init rather than the constructor, like the model, injectors, topologies and
        /// ticket factory.
        /// </summary>
        KazooSupport iSupport;
        List<Injector> iInjectors;

        readonly IWatchableThread iThread;
        Model iModel;
        AppSettings iSettings;
        Logger iLogger;
        IList<IDisposable> iDisposableServices;
        CrashReport iCrashReport;
        evtaFen.Settings iEvtaFen;
        ISecureSettings iPeldevioSecureSettings;
        readonly IDisposable iSendAnonymousStatisticsWatcher;
        readonly IDisposable iSendCrashReportsWatcher;
        /// <summary>
        /// Written by the model's view-state subscription and read by GetCurrentViewState.
        /// </summary>
        Models.IModelViewState iCurrentViewState;
        IDisposable iObserverViewState;
        readonly Models.ModelFeedOverrides feedOverrides;
        ITicketFactory ticketFactory;
        const int kMaxCacheEntries = 3000;
        /// <summary>
        /// Holds managers from both the constructor and Init, and is disposed first in Dispose.
        /// </summary>
        readonly CompositeDisposable disposables = new CompositeDisposable();
        TopologyNetwork topologyNetwork;
        Topology1 topology1;
        Topology2 topology2;
        Topology3 topology3;
        Topology4 topology4;
        Topology5 topology5;
        Topology6 topology6;
    }
}
