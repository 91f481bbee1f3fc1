using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CyreTro.Http;
using CyreTro.Os.App;
using CyreTro.Os.App.HttpClients;
using CyreTro.Tcp;
using CyreTro.Xen;
using CyreTro.Xen.Storage;
using evtaFen;
using Kazoo.Core;
using Kazoo.Core.Mocking;
using meldaTo;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The app core as the host starts it, in mocking mode, over a temporary folder: Application
    /// Init and Start on a watchable thread, with a dispatcher that records the view models shown.
    /// Its mocking server listens on port 12055 and Mvx is process-wide, so tests that use it
    /// run one at a time in the "Mvx" collection.
    /// </summary>
    public sealed class BootedCore : IDisposable
    {
        /// <summary>The README's example script: Kitchen and Lounge, each with a Playlist and a Radio source.</summary>
        public const string kScript = @"# Two players, each a room with a Playlist and a Radio source
network create kitchen-1 Kitchen Playlist Radio
network kitchen-1 playlist insert http://127.0.0.1/one.flac One
network kitchen-1 playlist insert http://127.0.0.1/two.flac Two
network create lounge-1 Lounge Playlist Radio
network lounge-1 radio preset 0 http://127.0.0.1/stream.mp3 Mock Radio
network lounge-1 product source 1
network lounge-1 product standby true
";

        private readonly bool iOwnsFolder;
        private MockingClient iClient;

        public BootedCore(TempFolder aFolder = null)
        {
            iOwnsFolder = aFolder == null;
            Folder = aFolder ?? new TempFolder();
            Thread = new TestWatchableThread();
            Dispatcher = new RecordingDispatcher();
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<ILocalisedTextProvider>(new Texts());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(Dispatcher);
            var keyPair = Task.FromResult<IKeyPair>(new KeyPair());
            var init = new AppInitParams(Thread, new HttpClientFactory(new DefaultMessageHandlerFactory(null)), new FileSystem(Folder), new HttpUtility(),
                new SystemInfo(), new NetworkInfo(), new ExceptionFormatter(), new CryptographyUtilities(), new FrameworkRuntime(),
                new HttpFrameworkFactory(), new HttpWatchdogFactory(), new TcpServerFactory(), new AnalyticsSupport(),
                new AssemblyInfo(typeof(Application).Assembly), Folder, s => new SecureSettings(s, keyPair));
            init.EnableMocking = true;
            // The host's watchable thread is its UI thread, where it builds and starts the app.
            Thread.Execute(() =>
            {
                App = new Application(init);
                App.Init();
                App.Start();
                Mvx.Resolve<IMvxAppStart>().Start();
            });
            Model = Mvx.Resolve<IModel>();
        }

        public TempFolder Folder { get; }
        public TestWatchableThread Thread { get; }
        public RecordingDispatcher Dispatcher { get; }
        public Application App { get; private set; }
        public IModel Model { get; }

        /// <summary>Posts a mocking script to the app's mocking server, as MockingClient does, and asserts it succeeded.</summary>
        public void Run(string aScript)
        {
            if (iClient == null)
            {
                iClient = new MockingClient("127.0.0.1", MockingServer.kDefaultPort, new Log());
            }
            MockingResult result = iClient.Execute(aScript, 10000);
            Assert.True(result.Success, result.Message);
        }

        /// <summary>Reads on the watchable thread until aDone holds (or about 10 s pass), and gives the last value read.</summary>
        public T WaitFor<T>(Func<T> aRead, Func<T, bool> aDone)
        {
            T value = default(T);
            for (int i = 0; i < 200; i++)
            {
                Thread.Execute(() => value = aRead());
                if (aDone(value))
                {
                    break;
                }
                System.Threading.Thread.Sleep(50);
            }
            return value;
        }

        /// <summary>The house's room of that name, once it is there.</summary>
        public IStandardRoom Room(string aName)
        {
            return WaitFor(() => Model.House.Rooms.Values.FirstOrDefault(r => r.Name == aName), r => r != null);
        }

        public void Dispose()
        {
            iClient?.Dispose();
            Thread.Execute(App.Dispose);
            Thread.Dispose();
            if (iOwnsFolder)
            {
                Folder.Dispose();
            }
        }

        /// <summary>The host's view dispatcher: it records each view model request and close.</summary>
        public sealed class RecordingDispatcher : IMvxViewDispatcher
        {
            public readonly List<MvxViewModelRequest> Requests = new List<MvxViewModelRequest>();
            public readonly List<IMvxViewModel> Closed = new List<IMvxViewModel>();

            public bool ShowViewModel(MvxViewModelRequest aRequest)
            {
                lock (Requests)
                {
                    Requests.Add(aRequest);
                }
                return true;
            }

            public bool Close(IMvxViewModel aViewModel)
            {
                lock (Closed)
                {
                    Closed.Add(aViewModel);
                }
                return true;
            }
        }

        sealed class Texts : ILocalisedTextProvider
        {
            public string Text(string aKey, string aDefault) => aDefault;
            public string Language => "en";
        }

        sealed class KeyPair : IKeyPair
        {
            public KeyPair()
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    PublicKey = rsa.ExportSubjectPublicKeyInfoPem();
                    PrivateKey = rsa.ExportPkcs8PrivateKeyPem();
                }
            }

            public string PublicKey { get; }
            public string PrivateKey { get; }
        }
    }
}
