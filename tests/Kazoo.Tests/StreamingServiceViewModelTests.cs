using System;
using System.Linq;
using System.Net.Http;
using CyreTro.Os.App;
using Kazoo.Core;
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json.Linq;
using StreamingService;
using WebServices;
using Xunit;
using static Kazoo.Tests.ViewModelTests1;

namespace Kazoo.Tests
{
    /// <summary>
    /// Signing in to the streaming services through the view models, over the booted core in
    /// mocking mode, against the stand-in web services. The home screen's streaming tile shows
    /// the login, error or browse screen for the service's state.
    /// </summary>
    [Collection("Mvx")]
    public class StreamingServiceViewModelTests : IDisposable
    {
        private readonly WebServicesHost iHost = WebServicesHost.Start();

        public StreamingServiceViewModelTests()
        {
            StreamingServiceQobuz.BaseUri = iHost.UriOf("qobuz").ToString();
        }

        public void Dispose() => iHost.Dispose();

        /// <summary>Selects the home screen's tile for that service and gives the screen it then shows.</summary>
        private static IMvxViewModel OpenTile<T>(BootedCore aCore, KazooViewModel aHome, Type aShown)
        {
            var tile = aCore.WaitFor(() => aHome.Tiles.FirstOrDefault(t => t.Tile is T), t => t != null);
            int shown = Count(aCore, aShown);
            Execute(aCore, aHome.CommandSet, tile);
            return Next(aCore, aShown, shown);
        }

        private static int Count(BootedCore aCore, Type aType)
        {
            lock (aCore.Dispatcher.Requests)
            {
                return aCore.Dispatcher.Requests.Count(r => r.ViewModelType == aType);
            }
        }

        /// <summary>Loads the next view model of that type shown after the first aSeen.</summary>
        private static IMvxViewModel Next(BootedCore aCore, Type aType, int aSeen)
        {
            var request = aCore.WaitFor(() => { lock (aCore.Dispatcher.Requests) { return aCore.Dispatcher.Requests.Where(r => r.ViewModelType == aType).Skip(aSeen).FirstOrDefault(); } }, r => r != null);
            Assert.True(request != null, "Shown: " + string.Join(" ", aCore.Dispatcher.Requests.Select(r => r.ViewModelType.Name)));
            return Load(aCore, request);
        }

        /// <summary>
        /// A player in the Kitchen signed in to Qobuz (the token is one the stand-in gave), and the
        /// home screen.
        /// </summary>
        private KazooViewModel SignedInQobuz(BootedCore aCore)
        {
            using (var client = new HttpClient())
            {
                string reply = client.GetStringAsync(iHost.UriOf("qobuz") + "user/login?app_id=QOBUZ_APP_ID&username=listener&password=" + Hash.Create("secret")).Result;
                aCore.Run("network create kitchen-1 Kitchen Playlist\nnetwork kitchen-1 credentials data qobuz.com QOBUZ_APP_ID\nnetwork kitchen-1 credentials token qobuz.com "
                    + (string)JObject.Parse(reply)["user_auth_token"] + "\nnetwork kitchen-1 credentials set qobuz.com listener secret");
            }
            return Load<KazooViewModel>(aCore);
        }

        [Fact]
        public void ASignInThePlayerRefusesShowsTheErrorScreenUntilItSignsInAgain()
        {
            using (var core = new BootedCore())
            {
                var home = SignedInQobuz(core);
                OpenTile<QobuzTile>(core, home, typeof(QobuzViewModel));

                int shown = Count(core, typeof(ErrorViewModel));
                core.Run("network kitchen-1 credentials status qobuz.com Subscription expired");
                var error = (ErrorViewModel)Next(core, typeof(ErrorViewModel), shown);
                Assert.StartsWith("Login error", core.WaitFor(() => error.Status, s => s?.StartsWith("Login error") == true));

                // Once the player signs in again, the tabs come back.
                shown = Count(core, typeof(QobuzViewModel));
                core.Run("network kitchen-1 credentials status qobuz.com");
                Next(core, typeof(QobuzViewModel), shown);
                core.Thread.Execute(error.Dispose);
            }
        }
    }
}
