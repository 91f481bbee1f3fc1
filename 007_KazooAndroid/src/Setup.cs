/*
 * Configures MvvmCross for the Android app: logging, binding targets, view model loading, view
 * presentation and the core application object. CreateApp builds the platform services, then
 * constructs, initialises and starts the core application. It then subscribes to messages that
 * clear web cookies on logout and open links in the system browser, and registers a notification
 * presenter. The view model loader and view presenter are registered as singletons, so later
 * resolves receive the same instances. All framework logging goes through one shared logger, which
 * writes only after its Logger has been set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Webkit;
using Kazoo.Core;
using Kazoo.Core.Controllers;
using Kazoo.Core.Messages;
using Kazoo.Core.Models;
using Kazoo.Core.Presentation;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.Messenger;
using evtaFen;
using ISettings = evtaFen.ISettings;
using meldaTo;
using CyreTro.Http;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Tcp;
using CyreTro.Xen;
using CyreTro.Xen.Storage;

namespace KazooAndroid
{
    public class Setup : MvxAndroidSetup
    {


        Context iApplicationContext;

        Kazoo.Core.Application iApp;

        /// <summary>
        /// These tokens are kept in fields so the messenger subscriptions stay alive, because a
        /// messenger subscription ends when its token is collected.
        /// </summary>
        IDisposable iSubscriptionCookies;

        IDisposable iSubscriptionOpenUri;

        /// <summary>
        /// Static and read only in CreateApp, so EnableMocking must be called before setup creates
        /// the app.
        /// </summary>
        private static bool iEnableMocking = false;

        public Setup(Context aApplicationContext)
            : base(aApplicationContext)
        {
            iApplicationContext = aApplicationContext;
            // Assigned after the base constructor has run; CreateLogProvider later returns this
            // same instance.
            logProvider = new AppLogProvider();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // AppCompat target factories are registered before the base ones.
            MvxAppCompatSetupHelper.FillTargetFactories(registry);
            base.FillTargetFactories(registry);
        }

        protected override IMvxViewModelLoader CreateViewModelLoader(IMvxViewModelLocatorCollection collection)
        {
            // Chains the default loader inside KazooViewModelLoader and then
            // WrappedTopLevelViewModelLoader, each given the navigation controller; IModel must
            // already be resolvable at this point.
            var baseViewModelLoader = base.CreateViewModelLoader(collection);
            var navigationController = Mvx.Resolve<IModel>().NavigationController;
            var viewModelLoader = new WrappedTopLevelViewModelLoader(new KazooViewModelLoader(baseViewModelLoader, navigationController), navigationController);
            // Registered so anything that resolves the loader gets this wrapped instance rather
            // than the default one.
            Mvx.RegisterSingleton<IMvxViewModelLoader>(viewModelLoader);
            return viewModelLoader;
        }

        public static void EnableMocking()
        {
            iEnableMocking = true;
        }

        /// <summary>
        /// Forwards log messages to a swappable ILog. Messages that arrive before a logger is set
        /// are dropped, and only the message text is written.
        /// </summary>
        private class MvxLog : IMvxLog
        {
            private readonly object lockObj = new object();
            private ILog logger = null;
            public bool Log(MvxLogLevel logLevel, Func<string> messageFunc, Exception exception = null, params object[] formatParameters)
            {
                ILog logger = null;
                // The reference is copied under the lock and written outside it, so a slow write
                // never blocks a setter.
                lock (lockObj)
                {
                    logger = this.logger;
                }
                if (logger != null)
                {
                    logger.Write(messageFunc());
                }
                // Reports success even when nothing was written.
                return true;
            }

            public ILog Logger
            {
                set
                {
                    lock (lockObj)
                    {
                        this.logger = value;
                    }
                }
            }
        }

        /// <summary>
        /// No-op disposable returned for log contexts, which this provider does not track.
        /// </summary>
        private class DummyContext : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private class AppLogProvider : IMvxLogProvider
        {

            private MvxLog log;

            public AppLogProvider()
            {
                this.log = new MvxLog();
            }

            public ILog Logger
            {
                set
                {
                    this.log.Logger = value;
                }
            }

            /// <summary>
            /// Every name and type shares the same MvxLog, so one Logger assignment covers all log
            /// calls.
            /// </summary>
            public IMvxLog GetLogFor(string name)
            {
                return this.log;
            }

            public IMvxLog GetLogFor<T>()
            {
                return this.log;
            }

            public IDisposable OpenMappedContext(string key, string value)
            {
                return new DummyContext();
            }

            public IDisposable OpenNestedContext(string message)
            {
                return new DummyContext();
            }
        }

        private AppLogProvider logProvider;
        protected override IMvxLogProvider CreateLogProvider()
        {
            return this.logProvider;
        }

        protected override IMvxApplication CreateApp()
        {
            AssemblyInfo assemblyInfo = new AssemblyInfo(Assembly.GetExecutingAssembly());
            EnvironmentAndroid environmentAndroid = new EnvironmentAndroid(assemblyInfo);            

            // Stops HTTP requests from sending an Expect: 100-continue header and waiting for the
            // interim response.
            ServicePointManager.Expect100Continue = false;

            Mvx.RegisterSingleton<ILocalisedTextProvider>(new LocalisedTextProvider());

            Console.WriteLine("Start app with mocking? " + iEnableMocking);

            IHttpClientFactory httpClientFactory = ConfigureHttp();

            var context = ApplicationContext;
            // Deferred factory: the core app passes in its settings and gets back secure settings
            // encrypted with a provider bound to the application context.
            Func<ISettings, ISecureSettings> secureSettingsFactory = (s) =>
            {
                var encryptionProvider = new AndroidEncryptionProvider(context, s);
                return new AndroidSecureSettings(s, encryptionProvider);
            };

            AppInitParams aip = new AppInitParams(new WatchableThreadAndroid(),
                                                httpClientFactory,
                                                new FileSystem(environmentAndroid),
                                                new HttpUtility(),
                                                new SystemInfo(),
                                                new NetworkInfo(),
                                                new ExceptionFormatter(),
                                                new CryptographyUtilities(),
                                                new FrameworkRuntime(),
                                                new HttpFrameworkFactory(),
                                                new HttpWatchdogFactory(),
                                                new TcpServerFactory(),
                                                new AppCenterAnalytics(),
                                                assemblyInfo,
                                                environmentAndroid,
                                                secureSettingsFactory);
            // Copies the static mocking flag into the init parameters before the application is
            // constructed.
            aip.EnableMocking = iEnableMocking;
            iApp = new Kazoo.Core.Application(aip);

            // Hooked before Init and Start, so failures during startup are reported too.
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledException;

            iApp.AddLogAppender(new AndroidLogAppender());

            // Init runs before IModel is resolved and before the store handler is registered;
            // Start runs after both.
            iApp.Init();

            var model = Mvx.Resolve<IModel>();

            PlayStoreHandler playStoreHandler = new PlayStoreHandler(iApplicationContext);
            Mvx.RegisterSingleton<IModelAppStoreHandler>(playStoreHandler);

            iApp.Start();

            // On cloud logout, all web cookies are removed; a failure is logged instead of being
            // thrown from the handler.
            iSubscriptionCookies = Mvx.Resolve<IMvxMessenger>().Subscribe<CloudAuthLogoutMessage>(m =>
            {
                try
                {
                    CookieManager.Instance.RemoveAllCookies(null);
                }
                catch (Exception e)
                {
                    model.Log.Write("Error clearing cookies: " + e);
                }
            });

            iSubscriptionOpenUri = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<OpenInPlatformBrowserMessage>(m =>
            {
                try
                {
                    // Starting an activity from the application context needs the NewTask flag,
                    // because no activity is launching it.
                    using (var intent = new Intent(Intent.ActionView))
                    {
                        intent.AddFlags(ActivityFlags.NewTask);
                        var androidUri = Android.Net.Uri.Parse(m.Uri);
                        intent.SetData(androidUri);
                        iApplicationContext.StartActivity(intent);
                    }
                }
                catch (Exception e)
                {
                    Mvx.Resolve<IModel>().Log.Write(e.ToString());
                    return;
                }
            });

            // The factory reads the current activity on each call, so notifications target
            // whichever activity is in front, and it may return null.
            Func<Activity> ActivityFactory = () => KazooAndroid.Instance?.CurrentActivity;
            Mvx.RegisterSingleton<INotificationPresenter>(new NotificationPresenter(ActivityFactory));

            return iApp;
        }

        private IHttpClientFactory ConfigureHttp()
        {
            // Registers the no-cache and no-redirect configurators on a factory built with the
            // default message handler factory.
            HttpClientFactory httpClientFactory = new HttpClientFactory(new DefaultMessageHandlerFactory(null));
            httpClientFactory.RegisterConfigurator(new DefaultNoCacheConfigurator());
            httpClientFactory.RegisterConfigurator(new DefaultNoRedirectConfigurator());
            return httpClientFactory;
        }

        /// <summary>
        /// Unsubscribes after the first report, so only the first unhandled exception reaches
        /// ReportException; an exception object that is not an Exception arrives as null.
        /// </summary>
        void AppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            iApp.ReportException(e.ExceptionObject as Exception);
            AppDomain.CurrentDomain.UnhandledException -= AppDomainUnhandledException;
        }

        /// <summary>
        /// Adds the RecyclerView assembly so its view types can be found when layouts are inflated.
        /// </summary>
        protected override IEnumerable<Assembly> AndroidViewAssemblies => base.AndroidViewAssemblies.Concat(new[] { typeof(MvxRecyclerView).Assembly }).ToList();

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            var presenter = new FragmentPresenter(Mvx.Resolve<IModel>(), AndroidViewAssemblies);
            // Asserts that no presenter was registered earlier, then registers this one so the
            // same instance is resolved everywhere.
            Do.Assert(!Mvx.CanResolve<IMvxAndroidViewPresenter>());
            Mvx.RegisterSingleton<IMvxAndroidViewPresenter>(presenter);
            return presenter;
        }

        protected override MvxBindingBuilder CreateBindingBuilder()
        {
            return new AndroidBindingBuilder();
        }

        protected override IEnumerable<Assembly> GetViewModelAssemblies()
        {
            var assemblies = base.GetViewModelAssemblies().ToList();
            // Adds this assembly so view models defined in the Android project are found too.
            assemblies.Add(Assembly.GetExecutingAssembly());
            return assemblies;
        }
    }

}
