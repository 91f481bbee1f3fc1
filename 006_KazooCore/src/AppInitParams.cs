/*
 * Carries the services that the host platform supplies to Application. The constructor stores
 * every argument in a matching property, and EnableMocking always starts out false. Application
 * reads these properties while it builds the logger, settings, crash reporting, topologies,
 * auto-update and model. Most properties can only be set in the constructor; EnableMocking and
 * Analytics also have public setters.
 */
using System;

using CyreTro.Http;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Tcp;
using CyreTro.Xen;
using evtaFen;
using ISettings = evtaFen.ISettings;

namespace Kazoo.Core
{
    public class AppInitParams
    {
        public AppInitParams(IWatchableThread aWatchableThread, IHttpClientFactory httpClientFactory, IFileSystem aFileSystem, IHttpUtility aHttpUtility, ISystemInfo aSystemInfo, INetworkInfo aNetworkInfo, IExceptionFormatter aExceptionFormatter, ICryptographyUtilities aCryptographyUtilities, IFrameworkRuntime aFrameworkRuntime, IHttpFrameworkFactory aHttpFrameworkFactory, IHttpWatchdogFactory aHttpWatchdogFactory, ITcpServerFactory aTcpServerFactory,
            IAnalyticsSupport analytics, IAssemblyInfo assemblyInfo, IEnvironment environment, Func<ISettings, ISecureSettings> secureSettingsFactory)
        {
            WatchableThread = aWatchableThread;
            FileSystem = aFileSystem;
            HttpUtility = aHttpUtility;
            SystemInfo = aSystemInfo;
            NetworkInfo = aNetworkInfo;
            ExceptionFormatter = aExceptionFormatter;
            CryptographyUtilities = aCryptographyUtilities;
            FrameworkRuntime = aFrameworkRuntime;
            HttpFrameworkFactory = aHttpFrameworkFactory;
            HttpWatchdogFactory = aHttpWatchdogFactory;
            TcpServerFactory = aTcpServerFactory;
            // EnableMocking starts false and can only be switched on through its public setter.
            // Application copies it in its own constructor, so it must be set before the
            // Application is created to have any effect.
            EnableMocking = false;
            Analytics = analytics;
            HttpClientFactory = httpClientFactory;
            AssemblyInfo = assemblyInfo;
            Environment = environment;
            SecureSettingsFactory = secureSettingsFactory;
        }
        
        public IWatchableThread WatchableThread { get; private set; }
        public IFileSystem FileSystem { get; private set; }
        public IHttpUtility HttpUtility { get; private set; }
        public ISystemInfo SystemInfo { get; private set; }
        public INetworkInfo NetworkInfo { get; private set; }
        public IExceptionFormatter ExceptionFormatter { get; private set; }
        public ICryptographyUtilities CryptographyUtilities { get; private set; }
        public IFrameworkRuntime FrameworkRuntime { get; private set; }
        public IHttpFrameworkFactory HttpFrameworkFactory { get; private set; }
        public IHttpWatchdogFactory HttpWatchdogFactory { get; private set; }
        public ITcpServerFactory TcpServerFactory { get; private set; }
        public bool EnableMocking { get; set; }
        /// <summary>
        /// Application copies Analytics once in its constructor, so replacing it afterwards is not
        /// seen by an existing Application.
        /// </summary>
        public IAnalyticsSupport Analytics { get; set; }
        public IHttpClientFactory HttpClientFactory { get; private set; }
        public IAssemblyInfo AssemblyInfo { get; private set; }
        public IEnvironment Environment { get; private set; }
        /// <summary>
        /// Application calls this factory once, passing the evtaFen settings store it creates; the
        /// result backs its AppSettings.
        /// </summary>
        public Func<ISettings, ISecureSettings> SecureSettingsFactory { get; private set; }
    }
}
