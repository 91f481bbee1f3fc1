using System;
using System.Linq;
using System.Net.Http;
using CyreTro.Os;
using CyreTro.Os.App;
using Kazoo.Core;
using KazooAndroid;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using WebServices;
using Xunit;
using static Kazoo.Tests.LaunchedApp;
using static Kazoo.Tests.MyMusicScreenTests;

namespace Kazoo.Tests
{
    /// <summary>
    /// The streaming services through their screens in the launched app: sign in and out,
    /// browse, play on the room and favourites, against the stand-in web services. Each test has a
    /// room of its own, whose player's credentials service holds the sign-in.
    /// </summary>
    [Collection("Screens")]
    public class StreamingScreenTests : IDisposable
    {
        private const string kTidalPlayerSources = "<SourceList><Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
            + "<Source><Name>Radio</Name><Type>Radio</Type><Visible>true</Visible><SystemName>Radio</SystemName></Source></SourceList>";

        private readonly LaunchedApp iApp;
        private readonly KazooView iKazoo;
        private string iPlayer;
        private InjectorDevice iTidalPlayer;

        public StreamingScreenTests(LaunchedApp aApp)
        {
            iApp = aApp;
            iKazoo = Top<KazooView>();
        }

        /// <summary>Takes the test's player away again, and waits for the home screen to have shown what follows.</summary>
        public void Dispose()
        {
            if (iPlayer != null)
            {
                iApp.Script("network remove " + iPlayer);
            }
            if (iTidalPlayer != null)
            {
                ((TopologyNetwork)Mvx.Resolve<IModel>().House.Network).Remove(iTidalPlayer);
            }
            WaitFor(() => Texts(V("toolbar", iKazoo.Window.DecorView)).FirstOrDefault(), t => t == null || !t.StartsWith("Streaming"));
            Settle(1000);
        }

        [Fact]
        public void QobuzSignsOutAndInBrowsesToAnAlbumPlaysATrackAndFavouritesAnAlbumAndATrack()
        {
            string token = QobuzToken();
            iPlayer = "streaming-qobuz-1";
            iApp.Script("network create streaming-qobuz-1 StreamingQobuz Playlist\nnetwork streaming-qobuz-1 credentials data qobuz.com QOBUZ_APP_ID\n"
                + "network streaming-qobuz-1 credentials token qobuz.com " + token + "\nnetwork streaming-qobuz-1 credentials set qobuz.com listener secret");
            Room("StreamingQobuz");
            OpenTile("Qobuz", "Discover (6)");

            // Signing out from the settings dialog brings the login screen back.
            SignOut("listener");
            SignIn("Discover (6)");
            Assert.Equal(new[] { "Discover (6)", "Genres (2)", "My Qobuz (3)" }, Texts(V("tabs")));

            Assert.Equal(new[] { "New releases", "Qobuz playlists", "Most streamed", "Best sellers", "Qobuz picks", "Press awards" }, Loaded("mymusic_list", 6));
            ItemClick("mymusic_list", 2);
            Assert.Equal(new[] { "", "Harbour Lights", "Blue Hours" }, Loaded("mymusic_grid", 3));
            ItemClick("mymusic_grid", 1);
            Assert.Equal(new[] { "", "Harbour Lights", "Northern Line", "Paper Boats" }, Loaded("mymusic_album_list", 4));
            ItemClick("mymusic_album_list", 2);
            Assert.Equal("Northern Line", Queue("Northern Line"));
            Assert.Equal("Playing", Playing());
            Click(AlbumHeaderActions());
            ActionItem("actionmode_playnext");
            Assert.Equal("Northern Line Harbour Lights Northern Line Paper Boats", Queue("Northern Line Harbour Lights Northern Line Paper Boats"));

            // The track's and the album's (its header's) action modes favourite them and take them out again.
            Favourite("mymusic_album_list", 2, true);
            Click(AlbumHeaderActions());
            ActionItem("actionmode_favourite");
            Assert.Equal("Harbour Lights; Northern Line", WaitFor(() => QobuzFavourites(token), f => f == "Harbour Lights; Northern Line"));
            Favourite("mymusic_album_list", 2, false);
            Click(AlbumHeaderActions());
            ActionItem("actionmode_unfavourite");
            Assert.Equal("; ", WaitFor(() => QobuzFavourites(token), f => f == "; "));
            Back();
            Back();
        }

        [Fact]
        public void TidalSignsInThroughItsOAuthPageBrowsesPlaysFavouritesATrackAndSignsOut()
        {
            // A mock player's OAuth service takes no tokens, so this player has one that keeps them.
            var network = (TopologyNetwork)Mvx.Resolve<IModel>().House.Network;
            var log = new meldaTo.Log();
            StreamingServiceTests.DeviceOAuth oauth = null;
            iTidalPlayer = network.AddDevice("streaming-tidal-1", device =>
            {
                device.Add<IProxyProduct>(new ServiceProductMock(device, "StreamingTidal", "Main", kTidalPlayerSources, "Info Time", "Peldevio", "Model", "P1", string.Empty, log));
                device.Add<IProxyInfo>(new ServiceInfoMock(device, log));
                device.Add<IProxyTime>(new ServiceTimeMock(device, log));
                device.Add<IProxyPlaylist>(new ServicePlaylistMock(device, log));
                device.Add<IProxyRadio>(new ServiceRadioMock(device, log));
                device.Add<IProxyOAuth>(oauth = new StreamingServiceTests.DeviceOAuth(device, log));
            });
            Room("StreamingTidal");
            OpenTile("TIDAL", null);
            AnswerTidalRegistration();

            // The login screen offers the service's page, which Back closes; the stand-in's page signs the
            // account in at once and sends the browser on to the app's redirect address.
            Click("login_oauth_button");
            Assert.Equal("Login with TIDAL", WaitFor(() => Text("oauth_login_title"), t => t != null));
            Back();
            Assert.Null(WaitFor(() => V("oauth_login_title"), v => v == null));
            Click("login_oauth_button");
            Assert.Equal("Login with TIDAL", WaitFor(() => Text("oauth_login_title"), t => t != null));
            var page = (Android.Webkit.WebView)V("webView");
            string loginUrl = WaitFor(() => Ui(() => page.Url), u => u != null);
            Uri redirect;
            using (var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                redirect = browser.GetAsync(iApp.Services.UriOf("tidal") + "authorize" + new Uri(loginUrl).Query).Result.Headers.Location;
            }
            Ui(() => page.LoadUrl(redirect.ToString()));
            Assert.Equal(new[] { "What's new (5)", "Rising (2)", "Genres (2)", "Playlists (1)", "My TIDAL (5)" },
                WaitFor(() => Texts(V("tabs")).ToArray(), t => t.FirstOrDefault()?.StartsWith("What's new") == true));

            Assert.Equal(new[] { "New albums", "New playlists", "New tracks", "Top albums", "Top tracks" }, Loaded("mymusic_list", 5));
            ItemClick("mymusic_list", 0);
            Assert.Equal(new[] { "", "Night Market", "Low Tide" }, Loaded("mymusic_grid", 3));
            ItemClick("mymusic_grid", 2);
            Assert.Equal(new[] { "", "Moorings", "Shingle" }, Loaded("mymusic_album_list", 3));
            ItemClick("mymusic_album_list", 2);
            Assert.Equal("Shingle", Queue("Shingle"));
            Assert.Equal("Playing", Playing());

            // My TIDAL lists the track once it is a favourite, and no more once it is not.
            Favourite("mymusic_album_list", 2, true);
            Back();
            Back();
            Tab(4);
            Assert.Equal("Shingle / The Harbour Lights", FavouriteTracks(1).Single());
            Favourite("List", 0, false);
            Back();
            Assert.Empty(FavouriteTracks(0));
            Back();

            SignOut("listener@example.com");
            Assert.Equal("Log In", WaitFor(() => Text("login_oauth_button"), t => t != null));
            Assert.Empty(WaitFor(() => oauth.Tokens, t => t.Length == 0));
            AnswerTidalRegistration();

            // Another tile, so that no TIDAL login screen shows again (and asks for an offer) when the player goes.
            OpenTile("Radio", null);
            Assert.Null(WaitFor(() => V("login_oauth_button"), v => v == null));
        }

        [Fact]
        public void TuneInListsCategoriesAndStationsPlaysOneFavouritesOneWithThePasswordAndSignsOut()
        {
            iPlayer = "streaming-tunein-1";
            iApp.Script("network create streaming-tunein-1 StreamingTuneIn Playlist Radio Single\nnetwork streaming-tunein-1 credentials token tunein.com tunein\n"
                + "network streaming-tunein-1 credentials data tunein.com {\"partnerId\":\"YOUR_TUNEIN_PARTNER_ID\"}\nnetwork streaming-tunein-1 credentials set tunein.com listener secret");
            Room("StreamingTuneIn");
            OpenTile("TuneIn", null);

            Assert.Equal(new[] { "", "Music", "News", "Trending on TuneIn" }, Loaded("list", 4));
            ItemClick("list", 1);
            Assert.Equal(new[] { "Stations", "Shows" }, Loaded("TrackList", 2));
            ItemClick("TrackList", 0);
            Assert.Equal(new[] { "Harbour FM", "Valley Jazz" }, Loaded("TrackList", 2));
            ItemClick("TrackList", 0);
            Assert.Equal("Playing", Playing());

            // Favouriting asks for the account's password first; a wrong one is refused there.
            Favourite("TrackList", 1, true);
            Assert.Equal("listener", WaitFor(() => Text("TuneInUsername"), t => t != null));
            Type("PasswordText", "wrong");
            Click("TuneInPasswordOk");
            Assert.NotNull(WaitFor(() => Text("TuneInPasswordFailed"), t => t != null && V("TuneInPasswordFailed").Visibility == Android.Views.ViewStates.Visible));
            Type("PasswordText", "secret");
            Click("TuneInPasswordOk");
            Assert.Null(WaitFor(() => V("PasswordText"), v => v == null));
            Favourite("TrackList", 1, true);

            // The account's presets hold it.
            Assert.Contains("Valley Jazz", WaitFor(TuneInPresets, p => p.Contains("Valley Jazz")));
            Back();
            Back();

            SignOut("listener");
        }

        [Fact]
        public void LorvoNorListsCategoriesAndFavouritesPlaysAChannelFavouritesItAndSignsOutAndIn()
        {
            string token = iApp.Services.Service<LorvoNor>().Login("listener", "secret");
            iPlayer = "streaming-lorvonor-1";
            iApp.Script("network create streaming-lorvonor-1 StreamingLorvoNor Playlist Radio Single\nnetwork streaming-lorvonor-1 credentials token lorvonor.com " + token
                + "\nnetwork streaming-lorvonor-1 credentials data lorvonor.com {\"membership\":\"active\"}\nnetwork streaming-lorvonor-1 credentials set lorvonor.com listener secret");
            Room("StreamingLorvoNor");
            OpenTile("LorvoNor", "Categories (2)");

            Assert.Equal(new[] { "Categories (2)", "Favourites (1)" }, Texts(V("tabs")));
            Tab(1);
            Assert.Equal(new[] { "", "Night Drive" }, Loaded("list", 2));
            Tab(0);
            Assert.Equal(new[] { "Electronic", "Jazz & Blues" }, Loaded("mymusic_list", 2));
            ItemClick("mymusic_list", 1);
            Assert.Equal(new[] { "Blues Room", "Smooth Jazz" }, Loaded("List", 2));
            ItemClick("List", 1);
            Assert.Equal("Playing", Playing());

            Favourite("List", 1, true);
            Assert.Equal("nightdrive smooth", WaitFor(() => LorvoNorFavourites(token), f => f == "nightdrive smooth"));
            Favourite("List", 1, false);
            Assert.Equal("nightdrive", WaitFor(() => LorvoNorFavourites(token), f => f == "nightdrive"));
            Back();

            SignOut("listener");
            SignIn("Categories (2)");
        }

        /// <summary>Picks the room from the toolbar's room.</summary>
        private void Room(string aName)
        {
            Click("toolbar_room");
            ItemClick("roomlist", Index("roomlist", aName));
            Assert.Equal(aName, WaitFor(() => Texts(V("toolbar", iKazoo.Window.DecorView)).FirstOrDefault(), t => t == aName));
        }

        /// <summary>Chooses the service's tile in the drawer and waits for its first tab (when it has tabs).</summary>
        private static void OpenTile(string aTitle, string aFirstTab)
        {
            ItemClick("view_drawer_list", Index("view_drawer_list", aTitle));
            if (aFirstTab != null)
            {
                Assert.Equal(aFirstTab, WaitFor(() => Texts(V("tabs")).FirstOrDefault(), t => t == aFirstTab));
            }
        }

        /// <summary>
        /// TIDAL's login screen asks the registration service for its offer 3 s after it shows; answers
        /// it through the mocking server, and waits for the login screen to hold the offer's banner.
        /// </summary>
        private void AnswerTidalRegistration()
        {
            iApp.Script("registration post {\"callback\":\"http://127.0.0.1/offer\",\"banner\":\"http://127.0.0.1/banner.png\"}");
            Assert.Equal("http://127.0.0.1/banner.png", WaitFor(() => (ViewModelOf(Ui(() => iKazoo.SupportFragmentManager.FindFragmentById(Resource.Id.TopLevelNavigationContentLayout))) as LoginViewModel)?.BannerUrl,
                b => b == "http://127.0.0.1/banner.png"));
        }

        /// <summary>The place of the first item of a list that starts with aText.</summary>
        private static int Index(string aList, string aText)
        {
            return Array.FindIndex(WaitFor(() => Items(aList), i => i.Any(t => t.StartsWith(aText))), t => t.StartsWith(aText));
        }

        /// <summary>Signs out from the service's settings dialog, which names the account, and waits for the login screen.</summary>
        private void SignOut(string aAccount)
        {
            Menu("menu_logout");
            Assert.Equal(aAccount, WaitFor(() => Text("streaming_service_account"), a => a == aAccount));
            Click("streaming_service_logout");
            Assert.NotNull(WaitFor(() => V("login_status"), v => v != null));
        }

        /// <summary>Signs in on the login screen, first with a wrong password, which its status tells of; gives the service's screen.</summary>
        private static void SignIn(string aFirstTab)
        {
            Type("login_username", "listener");
            Type("login_password", "wrong");
            Click("login_button");
            Assert.Equal("Invalid username and password combination", WaitFor(() => Text("login_status"), s => s == "Invalid username and password combination"));
            Type("login_password", "secret");
            Click("login_button");
            Assert.Equal(aFirstTab, WaitFor(() => Texts(V("tabs")).FirstOrDefault(), t => t == aFirstTab));
        }

        /// <summary>Favourites a list's item, or takes it out of the favourites, from its action mode.</summary>
        private static void Favourite(string aList, int aIndex, bool aFavourite)
        {
            ItemLongClick(aList, aIndex);
            ActionItem(aFavourite ? "my_music_action_favourite" : "my_music_action_remove_favourite");
        }

        /// <summary>The room's transport state, as the footer's transport controls hold it.</summary>
        private string Playing()
        {
            return WaitFor(() => ViewModelOf(Ui(() => iKazoo.SupportFragmentManager.FindFragmentById(Resource.Id.TransportControlsFooter))) as TransportControlsViewModelBase,
                t => t?.TransportState == "Playing")?.TransportState;
        }

        /// <summary>The button in an album's header that opens the album's action mode.</summary>
        private static Android.Views.View AlbumHeaderActions()
        {
            var list = (MvvmCross.Binding.Droid.Views.MvxListViewWithHeader)V("mymusic_album_list");
            return V("play_options", Ui(() => list.HeaderView));
        }

        /// <summary>My TIDAL's favourite tracks, once aCount of them show.</summary>
        private static string[] FavouriteTracks(int aCount)
        {
            ItemClick("mymusic_list", Array.IndexOf(Loaded("mymusic_list", 5), "My tracks"));
            return Loaded("List", aCount);
        }

        /// <summary>A user token from the Qobuz stand-in, as the player gets one by signing in there.</summary>
        private string QobuzToken()
        {
            return (string)JObject.Parse(Get(iApp.Services.UriOf("qobuz") + "user/login?app_id=QOBUZ_APP_ID&username=listener&password=" + Hash.Create("secret")))["user_auth_token"];
        }

        /// <summary>The titles of the user's favourite albums, then of the tracks, as the stand-in holds them.</summary>
        private string QobuzFavourites(string aToken)
        {
            JObject favourites = JObject.Parse(Get(iApp.Services.UriOf("qobuz") + "favorite/getUserFavorites?app_id=QOBUZ_APP_ID&user_auth_token=" + aToken));
            return string.Join("; ", new[] { "albums", "tracks" }.Select(k => string.Join(", ", favourites[k]["items"].Select(i => (string)i["title"]))));
        }

        private string TuneInPresets()
        {
            JObject presets = JObject.Parse(Get(iApp.Services.UriOf("tunein") + "Browse.ashx?c=presets&username=listener&partnerId=YOUR_TUNEIN_PARTNER_ID"));
            return string.Join(", ", presets["body"].Select(p => (string)p["text"]));
        }

        private string LorvoNorFavourites(string aToken)
        {
            string reply = Get(iApp.Services.UriOf("lorvonor") + "player/favorites.php?action=list&login=listener&token=" + aToken);
            return string.Join(" ", JArray.Parse(reply).Select(i => (string)i));
        }

        private static string Get(string aUri)
        {
            using (var client = new HttpClient())
            {
                return client.GetStringAsync(aUri).Result;
            }
        }
    }
}
