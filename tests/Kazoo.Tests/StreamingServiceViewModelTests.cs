using System;
using System.Linq;
using System.Net.Http;
using CyreTro.Os;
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
            CyreTro.Tidal.TidalSessionOptions.kDefaultBaseUri = CyreTro.Tidal.TidalSessionOptions.kDefaultAuthBaseUri = iHost.UriOf("tidal").ToString();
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

        private static string[] Titles(BootedCore aCore, MyMusicListViewModel aList, int aCount)
        {
            return aCore.WaitFor(() => aList.Snapshot == null || aList.Count != aCount ? new string[0]
                : Enumerable.Range(0, aCount).Select(i => aList.Snapshot[i]?[aCore.Model.TagManager.Container.Title]?.Value).ToArray(), t => t.Length == aCount && t.All(s => s != null));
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
        public void QobuzSignsInWithGoodThenWrongCredentialsAndBrowses()
        {
            using (var core = new BootedCore())
            {
                var home = SignedInQobuz(core);
                var qobuz = (QobuzViewModel)OpenTile<QobuzTile>(core, home, typeof(QobuzViewModel));
                Assert.Equal(3, core.WaitFor(() => qobuz.Tabs.Count(), n => n == 3));

                // Signing out through the service's settings shows the login in its place.
                var settings = (StreamingServiceSettingsViewModel)Load(core, Execute(core, home.CommandLogout));
                Assert.Equal("listener", core.WaitFor(() => settings.Account, a => a == "listener"));
                int shown = Count(core, typeof(LoginViewModel));
                Execute(core, settings.CommandLogout);
                var login = (LoginViewModel)Next(core, typeof(LoginViewModel), shown);
                Assert.True(core.WaitFor(() => login.IsUsernamePasswordLogin, l => l));

                // A wrong password is refused there; the right one opens the tabs again, and they browse.
                core.Thread.Execute(() => { login.Username = "listener"; login.Password = "wrong"; });
                Execute(core, login.CommandLogin);
                Assert.Equal("Invalid username and password combination", core.WaitFor(() => login.Status, s => s == "Invalid username and password combination"));
                core.Thread.Execute(() => { login.Password = "secret"; });
                shown = Count(core, typeof(QobuzViewModel));
                Execute(core, login.CommandLogin);
                qobuz = (QobuzViewModel)Next(core, typeof(QobuzViewModel), shown);
                var tabs = core.WaitFor(() => qobuz.Tabs.Cast<MyMusicListViewModel>().ToArray(), t => t.Length == 3);
                Assert.Equal(new[] { "Discover", "Genres", "My Qobuz" }, tabs.Select(t => t.Title));
                Assert.Contains("Most streamed", Titles(core, tabs[0], 6));
                core.Thread.Execute(() => { login.Dispose(); settings.Dispose(); qobuz.Dispose(); });
            }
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

        [Fact]
        public void TidalLogsInThroughTheOAuthLoginPageAndBrowses()
        {
            using (var core = new BootedCore())
            {
                // The mock players' OAuth service takes no tokens, so this player has one that keeps them.
                var network = (TopologyNetwork)core.Model.House.Network;
                StreamingServiceTests.DeviceOAuth oauth = null;
                var log = new meldaTo.Log();
                network.AddDevice("tidal-1", device =>
                {
                    device.Add<IProxyProduct>(new ServiceProductMock(device, "Kitchen", "Main", StreamingServiceTests.kSources, "Info Time", "Peldevio", "Model", "P1", string.Empty, log));
                    device.Add<IProxyPlaylist>(new ServicePlaylistMock(device, log));
                    device.Add<IProxyOAuth>(oauth = new StreamingServiceTests.DeviceOAuth(device, log));
                });
                core.Room("Kitchen");
                var home = Load<KazooViewModel>(core);
                var login = (LoginViewModel)OpenTile<TidalTile>(core, home, typeof(LoginViewModel));
                Assert.True(core.WaitFor(() => login.IsOAuthLogin, l => l));
                var page = (OAuthLoginViewModel)Load(core, Execute(core, login.CommandLogin));
                Assert.Equal("Login with TIDAL", page.LoginTitle);

                // The embedded browser: the stand-in signs the account in at once and redirects.
                Uri redirect;
                using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    redirect = browser.GetAsync(iHost.UriOf("tidal") + "authorize" + new Uri(page.LoginUrl).Query).Result.Headers.Location;
                }
                int shown = Count(core, typeof(TidalViewModel));
                bool finished = false;
                core.Thread.Execute(() => finished = page.Finish(redirect));
                Assert.True(finished);
                Assert.Contains(page, core.Dispatcher.Closed);

                var tidal = (TidalViewModel)Next(core, typeof(TidalViewModel), shown);
                Assert.Single(oauth.Tokens);
                var tabs = core.WaitFor(() => tidal.Tabs.Cast<MyMusicListViewModel>().ToArray(), t => t.Length == 5);
                Assert.NotEmpty(Titles(core, tabs[0], core.WaitFor(() => tabs[0].Count, c => c > 0)));
                core.Thread.Execute(() => { login.Dispose(); page.Dispose(); tidal.Dispose(); });
            }
        }
    }
}
