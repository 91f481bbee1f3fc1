using System;
using System.Linq;
using Android.Views;
using Kazoo.Core;
using Kazoo.Core.Playlists;
using Kazoo.Core.ValueConverters;
using KazooAndroid;
using KazooAndroid.Controls;
using MvvmCross.Binding.Droid.Views;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// My Music, search, artist biography and information, through their screens in the launched app:
    /// a room with a Playlist source and a mock media server holding two artists' albums.
    /// </summary>
    [Collection("Screens")]
    public class MyMusicScreenTests : IDisposable
    {
        const string kScript = @"network create music-room-1 MusicRoom Playlist
network createserver library-server-1 Library Server
network library-server-1 mediaendpoint track Coltrane Giant http://127.0.0.1/giant.flac Giant Steps
network library-server-1 mediaendpoint track Coltrane Giant http://127.0.0.1/naima.flac Naima
network library-server-1 mediaendpoint track Stones Sticky http://127.0.0.1/brown.flac Brown Sugar";

        readonly LaunchedApp iApp;
        readonly KazooView iKazoo;

        public MyMusicScreenTests(LaunchedApp aApp)
        {
            iApp = aApp;
            iApp.Script(kScript);
            iKazoo = Top<KazooView>();
        }

        /// <summary>Takes the room and the server away again, so another test's server can be My Music's.</summary>
        public void Dispose()
        {
            iApp.Script("network remove music-room-1\nnetwork remove library-server-1");
        }

        [Fact]
        public void MyMusicTabsListAnAlbumsTracksATrackPlaysOnTheRoomAndAlbumsArePlayedNextAndLater()
        {
            OpenMyMusic();
            Assert.Equal(new[] { "Albums (2)", "Artists (2)", "Genres (0)", "Classical (0)" }, Texts(V("tabs")));
            Tab(0);
            Assert.Equal(new[] { "", "Giant / Coltrane", "Sticky / Stones" }, Loaded("mymusic_grid", 3));

            ItemClick("mymusic_grid", 1);
            Assert.Equal(new[] { "", "Giant Steps / Coltrane", "Naima / Coltrane" }, Loaded("mymusic_album_list", 3));
            ItemClick("mymusic_album_list", 2);
            Assert.Equal("Naima", Queue("Naima"));
            Assert.Equal("Playing", WaitFor(() => ViewModelOf(Fragment(Resource.Id.TransportControlsFooter)) as TransportControlsViewModelBase, t => t?.TransportState == "Playing")?.TransportState);

            // The album's play options (its header's action mode) and an album's long press in the list.
            var album = (MvxListViewWithHeader)V("mymusic_album_list");
            Click(V("play_options", Ui(() => album.HeaderView)));
            ActionItem("actionmode_playnext");
            Assert.Equal("Naima Giant Steps Naima", Queue("Naima Giant Steps Naima"));
            Back();
            // With the queue full, Play Later makes room first: the oldest track goes.
            iApp.Script("network music-room-1 playlist tracksmax 3");
            ItemLongClick("mymusic_grid", 2);
            ActionItem("my_music_action_play_later");
            Assert.Equal("Giant Steps Naima Brown Sugar", Queue("Giant Steps Naima Brown Sugar"));
        }

        [Fact]
        public void PlayLaterOfAnAlbumThatTheFullQueueCannotHoldLogsTheFailedRetry()
        {
            OpenMyMusic();
            Tab(0);
            Loaded("mymusic_grid", 3);
            // Making room for the second track takes the first, which the retry then inserts after: it fails.
            iApp.Script("network music-room-1 playlist tracksmax 1");
            string log = System.IO.Directory.GetFiles(iApp.Folder, "UserLog.txt", System.IO.SearchOption.AllDirectories).Single();
            int failures = PlayLaterFailures(log);
            ItemLongClick("mymusic_grid", 1);
            ActionItem("my_music_action_play_later");
            Assert.Equal(failures + 1, WaitFor(() => PlayLaterFailures(log), n => n > failures));
        }

        [Fact]
        public void AnArtistsPageShowsItsAlbumsBiographyAndImageAndAnUnknownArtistsNone()
        {
            OpenMyMusic();
            Tab(1);
            Assert.Equal(new[] { "Coltrane / Coltrane", "Stones / Stones" }, Loaded("mymusic_list", 2));
            ItemClick("mymusic_list", 0);
            Assert.Equal(new[] { "Coltrane was an American jazz saxophonist and composer.", "Giant / Coltrane" }, Loaded("album_grid_view", 2));
            Assert.EndsWith("/lastfm/images/coltrane-300.png", WaitFor(ArtistImage, u => u != null));
            Back();

            // After Back the Artists tab lists them again.
            Tab(1);
            Assert.Equal(new[] { "Coltrane / Coltrane", "Stones / Stones" }, Loaded("mymusic_list", 2));
            ItemClick("mymusic_list", 1);
            // The stand-in knows no such artist: once it has answered, the image and the biography are empty.
            Assert.Equal("", WaitFor(ArtistImage, u => u != null));
            Assert.Equal(new[] { "", "Sticky / Stones" }, Loaded("album_grid_view", 2));
            Back();
        }

        [Fact]
        public void SearchListsTheMatchesByKindOpensOneAndShowsTheNoResultsAndNoSearchScreens()
        {
            OpenMyMusic();
            Menu("menu_search");
            Type("editText", "gia");
            Assert.Equal(new[] { "Tracks (1)", "Albums (1)" }, WaitFor(() => Texts(V("tabs")).ToArray(), t => t.Length == 2));
            Assert.Equal(new[] { "", "Giant Steps / Coltrane" }, Loaded("list", 2));
            Tab(1);
            Assert.Equal(new[] { "Giant / Coltrane" }, Loaded("mymusic_list", 1));
            ItemClick("mymusic_list", 0);
            Assert.Equal(new[] { "", "Giant Steps / Coltrane", "Naima / Coltrane" }, Loaded("mymusic_album_list", 3));
            Back();

            Type("editText", "zzz");
            Assert.Equal("No results found", WaitFor(() => Texts(V("BottomRightView")).FirstOrDefault(), t => t == "No results found"));
            Type("editText", "");
            Assert.Equal("Enter a search", WaitFor(() => Texts(V("BottomRightView")).FirstOrDefault(), t => t == "Enter a search"));
            Back();
        }

        [Fact]
        public void InformationListsAnAlbumsTagsAndATracksTags()
        {
            OpenMyMusic();
            Tab(0);
            Loaded("mymusic_grid", 3);
            // A touch held on the album long-presses it; Back closes only its contextual bar, and My Music stays.
            Drag("mymusic_grid", 1, 1);
            ActionMode bar = WaitFor(() => Ui(() => ActionMode.Shown.LastOrDefault()), m => m != null);
            Back();
            Assert.False(bar.IsShowing);
            Assert.Equal("Albums (2)", Texts(V("tabs")).FirstOrDefault());
            Drag("mymusic_grid", 1, 1);
            ActionItem("my_music_action_information");
            WaitFor(() => Top<ContainerInformationView>(), v => v != null);
            Assert.Equal(new[] { "Title: / Giant", "Album Title: / Giant", "Artist: / Coltrane", "Album: / Giant" }, Loaded("list_view", 4));
            Back();

            ItemClick("mymusic_grid", 1);
            Loaded("mymusic_album_list", 3);
            ItemLongClick("mymusic_album_list", 2);
            ActionItem("my_music_action_information");
            WaitFor(() => Top<TrackInformationView>(), v => v != null);
            Assert.Equal(new[] { "Title: / Naima", "Album Title: / Giant", "Artist: / Coltrane", "Track: / 2", "URI: / http://127.0.0.1/naima.flac" },
                Loaded("list_view", 5));
            Back();
            Back();
        }

        /// <summary>
        /// Chooses the room, then the server's My Music tile in the drawer (choosing a server's tile makes it
        /// My Music's server, whichever server came first), and waits for its tabs.
        /// </summary>
        static void OpenMyMusic()
        {
            Click("toolbar_room");
            ItemClick("roomlist", Index("roomlist", "MusicRoom"));
            ItemClick("view_drawer_list", Index("view_drawer_list", "My Music / Library Server"));
            WaitFor(() => Texts(V("tabs")).FirstOrDefault(), t => t == "Albums (2)");
        }

        /// <summary>How many failed Play Laters the app's user log tells of.</summary>
        static int PlayLaterFailures(string aLog) => System.IO.File.ReadAllText(aLog).Split("PlayLater unsuccessful").Length - 1;

        static int Index(string aList, string aItem) => WaitFor(() => Items(aList).ToList(), i => i.Contains(aItem)).IndexOf(aItem);

        internal static void Tab(int aIndex)
        {
            var tabs = (ViewGroup)V("tabs");
            Click(Ui(() => tabs.GetChildAt(aIndex)));
        }

        /// <summary>A list's items once aCount of them show and none is still being read in.</summary>
        internal static string[] Loaded(string aList, int aCount) => WaitFor(() => Items(aList), i => i.Length == aCount && !i.Contains("..."));

        static string ArtistImage()
        {
            var grid = (MvxGridViewWithHeader)V("album_grid_view");
            return Ui(() => ((PicassoImageView)grid.HeaderView.FindViewById(Id("artwork"))).ImageUrl);
        }

        Android.Support.V4.App.Fragment Fragment(int aContainer) => Ui(() => iKazoo.SupportFragmentManager.FindFragmentById(aContainer));

        /// <summary>The track titles of the room's queue, as the playlist screen holds them.</summary>
        internal static string Queue(string aExpected)
        {
            Ui(() => Top<KazooView>().ViewModel.CommandPlaylist.Execute(null));
            var queue = (PlaylistViewModel)WaitFor(() => ViewModelOf(Top<PlaylistView>()), v => v != null);
            string titles = WaitFor(() => Ui(() => string.Join(" ", Enumerable.Range(0, queue.PlaylistSnapshot?.Count ?? 0).Select(i => queue.PlaylistSnapshot[i])
                .Where(i => i != null && !(i is IPlaylistAlbum))
                .Select(i => (string)new MediaMetadataTitleValueConverter().Convert(i.Metadata, typeof(string), null, null)))), t => t == aExpected);
            Back();
            return titles;
        }
    }
}
