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
    /// The app core as the host starts it, in mocking mode: Application.Init and Start, then
    /// mock scripts posted to its mocking server (port 12055, so one test at a time; Mvx is
    /// process-wide, so in the MvvmCross collection).
    /// </summary>
    [Collection("Mvx")]
    public class AppBootTests
    {
        const string kScript = @"# Two players, each a room with a Playlist and a Radio source
network create kitchen-1 Kitchen Playlist Radio
network kitchen-1 playlist insert http://127.0.0.1/one.flac One
network kitchen-1 playlist insert http://127.0.0.1/two.flac Two
network create lounge-1 Lounge Playlist Radio
network lounge-1 radio preset 0 http://127.0.0.1/stream.mp3 Mock Radio
network lounge-1 product source 1
network lounge-1 product standby true
";

        [Fact]
        public void MockBootShowsKazooFirstAndTheModelFollowsTheScripts()
        {
            using (var temp = new TempFolder())
            using (var thread = new TestWatchableThread())
            {
                var dispatcher = new Dispatcher();
                var app = Boot(temp, thread, dispatcher);
                try
                {
                    Assert.Equal(typeof(KazooViewModel), dispatcher.Requests.First().ViewModelType);

                    var model = Mvx.Resolve<IModel>();
                    using (var client = new MockingClient("127.0.0.1", MockingServer.kDefaultPort, new Log()))
                    {
                        MockingResult result = client.Execute(kScript, 10000);
                        Assert.True(result.Success, result.Message);
                        Assert.Equal(new[] { "Kitchen", "Lounge" }, WaitFor(thread, () => RoomNames(model), n => n.Length == 2));
                        Assert.Equal(EStandby.eAllInStandby, Standby(thread, model, "Lounge", s => s == EStandby.eAllInStandby));

                        Assert.True(client.Execute("network kitchen-1 product standby true", 10000).Success);
                        Assert.Equal(EStandby.eAllInStandby, Standby(thread, model, "Kitchen", s => s == EStandby.eAllInStandby));
                    }
                }
                finally
                {
                    thread.Execute(app.Dispose);
                }
            }
        }

        [Fact]
        public void VersionOneSettingsAreMigratedOnceAndKeptForTheNextRun()
        {
            using (var temp = new TempFolder())
            {
                System.IO.File.WriteAllText(System.IO.Path.Combine(temp.Path, "Options.xml"),
                    "<Dictionary><Entry><Key>kazoo.room</Key><Value>Kitchen</Value></Entry></Dictionary>");
                using (var thread = new TestWatchableThread())
                {
                    var app = Boot(temp, thread, new Dispatcher());
                    var settings = Mvx.Resolve<IModel>().Settings;
                    Assert.Equal("Kitchen", settings.Room);
                    Assert.Equal(2u, settings.Version);
                    settings.Room = "Lounge";
                    thread.Execute(app.Dispose);
                }
                using (var thread = new TestWatchableThread())
                {
                    var app = Boot(temp, thread, new Dispatcher());
                    Assert.Equal("Lounge", Mvx.Resolve<IModel>().Settings.Room);
                    thread.Execute(app.Dispose);
                }
            }
        }

        static Application Boot(TempFolder aTemp, TestWatchableThread aThread, Dispatcher aDispatcher)
        {
            Mvx.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            Mvx.RegisterSingleton<ILocalisedTextProvider>(new Texts());
            Mvx.RegisterSingleton<IMvxViewDispatcher>(aDispatcher);
            var keyPair = Task.FromResult<IKeyPair>(new KeyPair());
            var init = new AppInitParams(aThread, new HttpClientFactory(new DefaultMessageHandlerFactory(null)), new FileSystem(aTemp), new HttpUtility(),
                new SystemInfo(), new NetworkInfo(), new ExceptionFormatter(), new CryptographyUtilities(), new FrameworkRuntime(),
                new HttpFrameworkFactory(), new HttpWatchdogFactory(), new TcpServerFactory(), new AnalyticsSupport(),
                new AssemblyInfo(typeof(Application).Assembly), aTemp, s => new SecureSettings(s, keyPair));
            init.EnableMocking = true;
            Application app = null;
            // The host's watchable thread is its UI thread, where it builds and starts the app.
            aThread.Execute(() =>
            {
                app = new Application(init);
                app.Init();
                app.Start();
                Mvx.Resolve<IMvxAppStart>().Start();
            });
            return app;
        }

        static string[] RoomNames(IModel aModel)
        {
            return aModel.House.Rooms.Values.Select(r => r.Name).OrderBy(n => n).ToArray();
        }

        static EStandby Standby(TestWatchableThread aThread, IModel aModel, string aRoom, Func<EStandby, bool> aDone)
        {
            return WaitFor(aThread, () => aModel.House.Rooms.Values.First(r => r.Name == aRoom).Standby.Value, aDone);
        }

        static T WaitFor<T>(TestWatchableThread aThread, Func<T> aRead, Func<T, bool> aDone)
        {
            T value = default(T);
            for (int i = 0; i < 200; i++)
            {
                aThread.Execute(() => value = aRead());
                if (aDone(value))
                {
                    break;
                }
                Thread.Sleep(50);
            }
            return value;
        }

        sealed class Dispatcher : IMvxViewDispatcher
        {
            public readonly List<MvxViewModelRequest> Requests = new List<MvxViewModelRequest>();

            public bool ShowViewModel(MvxViewModelRequest aRequest)
            {
                Requests.Add(aRequest);
                return true;
            }

            public bool Close(IMvxViewModel aViewModel) => true;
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
