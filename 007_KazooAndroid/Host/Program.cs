// The Android host's part, for a run without a device: it registers the app's resources with the
// Android stand-in, points the streaming and artist information services at the stand-in web
// services (`dotnet run --project stubs/WebServices`, http://127.0.0.1:12080/ by default, or the
// address given as the first argument), has the UPnP stand-in announce the stand-in players of the
// file given as the second argument (as the environment variable KAZOO_STANDIN_PLAYERS does),
// creates the KazooAndroid application, launches MainActivity with the extra Mocking = true (so the
// app starts its mocking server on port 12055 instead of looking for players), and keeps the
// process running until SIGTERM or Ctrl+C. The app's other outside addresses (its cloud endpoints,
// the news feed) go through a proxy on 127.0.0.1 that nothing serves, so a run sends nothing off
// this machine.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Runtime;
using CyreTro.Tidal;
using CyreTro.TuneIn;
using Peldevio.Kazoo.Info.EchoNest;
using Peldevio.Kazoo.Info.LastFm;
using StreamingService;
using StreamingService.Ralvivel;

namespace KazooAndroid.Host
{
    public static class Program
    {
        public static void Main(string[] aArgs)
        {
            string services = aArgs.Length > 0 ? aArgs[0].TrimEnd('/') : "http://127.0.0.1:12080";
            TidalSessionOptions.kDefaultBaseUri = TidalSessionOptions.kDefaultAuthBaseUri = services + "/tidal/";
            TuneInSessionOptions.kBaseUri = services + "/tunein/";
            StreamingServiceQobuz.BaseUri = services + "/qobuz/";
            StreamingServiceLorvoNor.kBaseUri = services + "/lorvonor/";
            StreamingServiceLorvoNor.kBaseFavouritesUri = services + "/lorvonor/player/";
            RalvivelRestApiFactory.ProductionBaseUri = services + "/ralvivel/";
            LastFmDataSource.BaseUrl = services + "/lastfm/2.0/";
            EchoNestDataSource.BaseUrl = services + "/echonest/api/v4/";
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9") { BypassProxyOnLocal = true };
            if (aArgs.Length > 1)
            {
                Environment.SetEnvironmentVariable(CyreTro.Net.Core.Library.kStandInPlayers, Path.GetFullPath(aArgs[1]));
            }

            ResourceIdManager.Register(typeof(Resource), Path.Combine(AppContext.BaseDirectory, "Resources"));
            Application.Launch(typeof(KazooAndroid));
            var intent = new Intent(Application.Context, typeof(MainActivity));
            intent.PutExtra("Mocking", "true");
            Application.Context.StartActivity(intent);

            using (var stop = new ManualResetEventSlim())
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, aContext => { aContext.Cancel = true; stop.Set(); }))
            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, aContext => { aContext.Cancel = true; stop.Set(); }))
            {
                Console.WriteLine("KazooAndroid started in mocking mode; SIGTERM or Ctrl+C stops it.");
                stop.Wait();
            }
        }
    }
}
