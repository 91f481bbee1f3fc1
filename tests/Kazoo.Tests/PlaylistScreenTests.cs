/*
 * UI tests that drive the launched Android app through the LaunchedApp helpers. Each test first
 * scripts its own players with Create, or with iApp.Script, which record their UDNs in iPlayers.
 * It then chooses the room from the toolbar and moves between screens by drawer tiles, menu items
 * and row clicks. Since the app updates on its own thread, nearly every check waits through
 * WaitFor until the list items, text or toasts reach the expected state before asserting. Dispose
 * returns to the home screen and removes every recorded player, so later tests in the shared
 * Screens collection don't see this test's rooms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using KazooAndroid;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// Phone playlists, Add to and pins from their screens in the launched app. Each test makes its
    /// own room, chooses it from the toolbar and opens its tile from the drawer.
    /// </summary>
    [Collection("Screens")]
    public class PlaylistScreenTests : IDisposable
    {
        /// <summary>
        /// The app fixture shared by the Screens collection. Its Script method takes
        /// newline-separated network commands that create, configure and remove players.
        /// </summary>
        private readonly LaunchedApp iApp;
        /// <summary>
        /// UDNs of the players this test scripted. Create adds to it, and a server scripted
        /// directly is added by hand. Dispose removes every entry.
        /// </summary>
        private readonly List<string> iPlayers = new List<string>();

        /// <summary>
        /// xUnit builds a new instance for each test, so iPlayers and Dispose belong to one test,
        /// while aApp is the single fixture of the collection.
        /// </summary>
        public PlaylistScreenTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        [Fact]
        public void TheQueueSavedAsAPhonePlaylistIsListedOpenedRenamedEditedPlayedAndDeleted()
        {
            Create("playlists-1 PlaylistsRoom Playlist", "playlist insert http://127.0.0.1/mix-1.flac One",
                "playlist insert http://127.0.0.1/mix-2.flac Two", "playlist insert http://127.0.0.1/mix-3.flac Three");
            ChooseRoom("PlaylistsRoom");
            Menu("menu_playlist");
            // Three queued tracks show as four rows, the first with empty text, so the wait is on
            // a length of 4.
            WaitFor(() => Items("mymusic_playlist"), i => i.Length == 4);
            // Saving the queue asks for a name in the task field. Done submits it as the keyboard
            // key would, and Back leaves the queue screen.
            Menu("action_playlistsave");
            Type("task", "Mix");
            Done("task");
            Back();

            Tile("My Playlists");
            // Rows are clicked by position, so the index is read from the list as it is once Mix
            // appears; the wait keeps IndexOf from returning -1.
            ItemClick("list", Array.IndexOf(WaitFor(() => Items("list"), i => i.Contains("Mix")), "Mix"));
            Assert.Equal(new[] { "", "One", "Two", "Three" }, WaitFor(() => Items("editPlaylistListView"), i => i.Length == 4));
            Assert.Equal("Mix", Text("playlistNameEditText"));

            Type("playlistNameEditText", "Road Trip");
            Done("playlistNameEditText");
            // The toast naming the new title is the sign that the rename was stored before the
            // test leaves the screen.
            Assert.Contains("Road Trip", WaitFor(Toasts, t => t.Contains("Road Trip")));

            // One is dragged below Three; the playlist opened again has it there.
            Drag("editPlaylistListView", 1, 3);
            Back();
            // The index is looked up again after the rename because the list now holds a new
            // title. trip is reused by the later clicks on this playlist.
            int trip = Array.IndexOf(WaitFor(() => Items("list"), i => i.Contains("Road Trip")), "Road Trip");
            ItemClick("list", trip);
            // The order before the drag also had four rows, so the wait also checks that One is
            // last. For example, "", Two, Three, One.
            Assert.Equal(new[] { "", "Two", "Three", "One" }, WaitFor(() => Items("editPlaylistListView"), i => i.Length == 4 && i.Last() == "One"));

            // A long click starts selection on row 1 (Two), and the click on row 2 (Three) adds
            // it. Delete then removes both, leaving the single row One.
            ItemLongClick("editPlaylistListView", 1);
            ItemClick("editPlaylistListView", 2);
            ActionItem("playlist_item_menu_delete");
            Assert.Equal(new[] { "One" }, WaitFor(() => Items("editPlaylistListView"), i => i.Length == 1));

            // Back in the list the playlist is played on the room: its one track is added to the
            // queue and plays.
            Back();
            ItemLongClick("list", trip);
            ActionItem("my_music_action_play_now");
            Menu("menu_playlist");
            // The room's queue held One, Two, Three. Play now appends the playlist's single track,
            // giving five rows, and row 4 is the appended One.
            Assert.Equal(new[] { "", "One", "Two", "Three", "One" }, WaitFor(() => Items("mymusic_playlist"), i => i.Length == 5));
            // Views are read inside Ui so they are touched on the UI thread. The playing indicator
            // of row 4 must become visible.
            Assert.Equal(ViewStates.Visible, WaitFor(() => Ui(() => V("playlist_item_playing", ItemView("mymusic_playlist", 4)).Visibility), v => v == ViewStates.Visible));
            Back();

            ItemClick("list", trip);
            // Waiting for the name field shows that the edit screen is loaded before its button is
            // clicked.
            WaitFor(() => Text("playlistNameEditText"), t => t == "Road Trip");
            Click("button");
            ActionItem("actionmode_playlistdelete");
            Assert.Contains("Playlist deleted", WaitFor(Toasts, t => t.Contains("Playlist deleted")));
            Tile("My Playlists");
            // My Playlists is opened again and waited on until the deleted title is gone.
            Assert.DoesNotContain("Road Trip", WaitFor(() => Items("list"), i => !i.Contains("Road Trip")));
        }

        [Fact]
        public void AddToFromAListsActionModeMakesANamedPlaylistAndAddsToAnExistingOne()
        {
            // This room has no queue. The tracks come from a separate media server that is
            // scripted directly below.
            Create("addto-1 AddToRoom Playlist");
            iApp.Script(@"network createserver jazz-server-1 Jazz Server
network jazz-server-1 mediaendpoint track Monk Brilliant http://127.0.0.1/balue.flac Ba-lue Bolivar
network jazz-server-1 mediaendpoint track Monk Brilliant http://127.0.0.1/pannonica.flac Pannonica
network jazz-server-1 mediaendpoint track Evans Waltz http://127.0.0.1/waltz.flac Waltz for Debby");
            // The server did not go through Create, so its UDN is recorded here for Dispose to
            // remove.
            iPlayers.Add("jazz-server-1");
            ChooseRoom("AddToRoom");
            // The server shows in the drawer as My Music / followed by its name.
            ItemClick("view_drawer_list", Array.IndexOf(WaitFor(() => Items("view_drawer_list"), t => t.Contains("My Music / Jazz Server")), "My Music / Jazz Server"));
            // The first tab reads Albums (2) once both albums are counted. Tab 0 is then clicked
            // through Ui, which fetches the tab view on the UI thread.
            WaitFor(() => Texts(V("tabs")).FirstOrDefault(), t => t == "Albums (2)");
            Click(Ui(() => ((ViewGroup)V("tabs")).GetChildAt(0)));
            // The wait also rejects rows reading "...", so the assertion sees the loaded album
            // titles.
            Assert.Equal(new[] { "", "Brilliant / Monk", "Waltz / Evans" }, WaitFor(() => Items("mymusic_grid"), i => i.Length == 3 && !i.Contains("...")));

            // A new playlist needs a name: Save follows it.
            ItemLongClick("mymusic_grid", 1);
            ActionItem("my_music_action_add_to_playlist");
            Assert.False(WaitFor(() => V("addto_save"), v => v != null).Enabled);
            Type("RoomText", "Jazz");
            Assert.True(Ui(() => V("addto_save").Enabled));
            Click("addto_save");
            // Row 1 is the first album, which has two tracks, hence "with 2 tracks".
            Assert.Contains("Playlist Jazz created with 2 tracks", WaitFor(Toasts, t => t.Contains("Playlist Jazz created")));

            ItemLongClick("mymusic_grid", 2);
            ActionItem("my_music_action_add_to_playlist");
            // The second album is added to the existing Jazz playlist by choosing it from
            // addto_list instead of typing a name.
            ItemClick("addto_list", Array.IndexOf(WaitFor(() => Items("addto_list"), i => i.Contains("Jazz")), "Jazz"));
            Tile("My Playlists");
            ItemClick("list", Array.IndexOf(WaitFor(() => Items("list"), i => i.Contains("Jazz")), "Jazz"));
            // The first row reads Brilliant, followed by the two tracks of the first album and the
            // one of the second, in the order they were added.
            Assert.Equal(new[] { "Brilliant", "Ba-lue Bolivar", "Pannonica", "Waltz for Debby" }, WaitFor(() => Items("editPlaylistListView"), i => i.Length == 4));
            Click("button");
            ActionItem("actionmode_playlistdelete");
        }

        [Fact]
        public void ThePinsTileShowsTheRoomsPinsPlaysOneEditsThemAndPinsAnInput()
        {
            // The source list has a visible Playlist source and an Analog source Phono marked not
            // visible. Pins are set in slots 0 and 1, one of each kind.
            Create("pins-1 PinsRoom Playlist", "product sourcexml <SourceList>"
                + "<Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
                + "<Source><Name>Phono</Name><Type>Analog</Type><Visible>false</Visible><SystemName>Phono</SystemName></Source></SourceList>",
                "pins set 0 cyretrosource upnp http://127.0.0.1/morning.flac Morning",
                "pins set 1 cyretrosource playlist http://127.0.0.1/evening.flac Evening");
            ChooseRoom("PinsRoom");
            Tile("Pins");
            // The grid lists only the filled slots, in slot order.
            Assert.Equal(new[] { "Morning", "Evening" }, WaitFor(() => Items("devicePinsGridView"), i => i.SequenceEqual(new[] { "Morning", "Evening" })));
            ItemClick("devicePinsGridView", 0);
            Menu("menu_playlist");
            // Playing the Morning pin leaves its one track as the whole queue, and row 0 shows as
            // playing.
            Assert.Equal(new[] { "Morning" }, WaitFor(() => Items("mymusic_playlist"), i => i.SequenceEqual(new[] { "Morning" })));
            Assert.Equal(ViewStates.Visible, WaitFor(() => Ui(() => V("playlist_item_playing", ItemView("mymusic_playlist", 0)).Visibility), v => v == ViewStates.Visible));
            Back();

            // In edit mode the list shows every slot; Morning's shuffle is turned on from its row.
            Click("EditModeButton");
            // The edit list numbers slots from 1 and shows "..." for empty ones: two pins and four
            // empty slots make six rows.
            Assert.Equal(new[] { "1 / Morning", "2 / Evening", "3 / ...", "4 / ...", "5 / ...", "6 / ..." },
                WaitFor(() => Items("editPinsListView"), i => i.Length == 6 && i[1] == "2 / Evening"));
            // The grey icon shows shuffle off for Morning. After its row's ShuffleButton is
            // clicked, the black icon shows it on.
            Assert.Equal(Resource.Drawable.ic_shuffle_grey_24dp, ShuffleImage(0));
            // GetChildAt(0) is the first visible row, which is slot 1 while the list is not
            // scrolled.
            var list = (AbsListView)V("editPinsListView");
            Click(V("ShuffleButton", Ui(() => list.GetChildAt(0))));
            Assert.Equal(Resource.Drawable.ic_shuffle_black_24dp, WaitFor(() => ShuffleImage(0), r => r == Resource.Drawable.ic_shuffle_black_24dp));

            // Tap selects rows 0 and 1 through the list's own click handling. Swap exchanges the
            // two pins, so Evening moves to slot 1 and Morning to slot 2.
            Tap("editPinsListView", 0);
            Tap("editPinsListView", 1);
            Click("pins_swap");
            Assert.Equal("1 / Evening", WaitFor(() => Items("editPinsListView")[0], i => i == "1 / Evening"));
            Assert.Equal("2 / Morning", WaitFor(() => Items("editPinsListView")[1], i => i == "2 / Morning"));

            // Delete is disabled here, so the swap has left no row selected. Selecting row 0 shows
            // its 1-based slot number, 1, as the slot to delete.
            Assert.False(Ui(() => V("pins_delete").Enabled));
            Tap("editPinsListView", 0);
            Assert.Equal("1", Text("pins_number_to_delete"));
            Click("pins_delete");
            Assert.Equal("1 / ...", WaitFor(() => Items("editPinsListView")[0], i => i == "1 / ..."));
            Click("EditModeButton");
            // Slot 1 (Evening) is empty after the delete, so the grid keeps only Morning.
            Assert.Equal(new[] { "Morning" }, WaitFor(() => Items("devicePinsGridView"), i => i.SequenceEqual(new[] { "Morning" })));

            // An input's pin button opens the pins selection; the first slot, empty now, takes it.
            Tile("Inputs");
            // The Phono row is found by name, and the wait holds until IndexOf finds it. Its pin
            // button is then clicked.
            Click(V("input_pin", ItemView("inputs_list", WaitFor(() => Array.IndexOf(Names("inputs_list"), "Phono"), i => i >= 0))));
            // Only the first two slots are checked: slot 1, emptied by the delete, and slot 2,
            // which holds Morning.
            Assert.Equal(new[] { "1 / ...", "2 / Morning" }, WaitFor(() => Items("pinsSelectionListView").Take(2).ToArray(), i => i.Length == 2 && i[1] == "2 / Morning"));
            ItemClick("pinsSelectionListView", 0);
            Tile("Pins");
            // Choosing slot 1 pins Phono there, so the grid now lists Phono before Morning.
            Assert.Equal(new[] { "Phono", "Morning" }, WaitFor(() => Items("devicePinsGridView"), i => i.SequenceEqual(new[] { "Phono", "Morning" })));

            // Morning, its shuffle on, plays with the player's shuffle on: the queue offers to turn it off.
            ItemClick("devicePinsGridView", 1);
            Menu("menu_playlist");
            // The title is read through FindItem on the top screen's options menu. The null checks
            // let WaitFor retry until the menu and item exist.
            Assert.Equal("Shuffle off", WaitFor(() => Ui(() => Top().OptionsMenu?.FindItem(Id("action_playlistshuffle"))?.TitleFormatted), t => t == "Shuffle off"));
        }

        /// <summary>A player of this test's own, made by the mocking script, with the words passed to its services.</summary>
        private void Create(string aPlayer, params string[] aWords)
        {
            // The UDN is the first word of aPlayer, and each extra word becomes its own line sent
            // in one script. For example, ("pins-1 PinsRoom Playlist", "pins set 0 ...") sends
            // "network create pins-1 PinsRoom Playlist" then "network pins-1 pins set 0 ...".
            string udn = aPlayer.Split(' ')[0];
            iApp.Script(string.Join("\n", new[] { "network create " + aPlayer }.Concat(aWords.Select(w => "network " + udn + " " + w))));
            iPlayers.Add(udn);
        }

        /// <summary>Opens a tile of the drawer by its title.</summary>
        private static void Tile(string aTitle)
        {
            // The wait on Names makes sure the title is listed, so IndexOf gives a real row
            // position for ItemClick.
            ItemClick("view_drawer_list", Array.IndexOf(WaitFor(() => Names("view_drawer_list"), t => t.Contains(aTitle)), aTitle));
        }

        /// <summary>The keyboard's Done key in a text field.</summary>
        private static void Done(string aName)
        {
            var text = (EditText)V(aName);
            // OnEditorAction runs through Ui on the UI thread. Settle then lets the app handle the
            // action before the next step.
            Ui(() => text.OnEditorAction(ImeAction.Done));
            Settle();
        }

        /// <summary>A tap on an item's row, as the list's own click listener takes it.</summary>
        private static void Tap(string aList, int aIndex)
        {
            var list = (AdapterView)V(aList);
            View row = ItemView(aList, aIndex);
            // PerformItemClick calls the list's item click listener with the row's own view,
            // passing the index as both position and id.
            Ui(() => list.PerformItemClick(row, aIndex, aIndex));
            Settle();
        }

        /// <summary>The image a pin's shuffle button shows in the pins edit list.</summary>
        private static int ShuffleImage(int aIndex) => Ui(() => ((ImageView)V("ShuffleButton", ItemView("editPinsListView", aIndex))).Drawable?.ResourceId ?? 0);

        /// <summary>
        /// Joins every toast shown so far into one string, so WaitFor can look for a message with
        /// Contains. Toast.Shown is read under a lock on itself.
        /// </summary>
        private static string Toasts()
        {
            lock (Toast.Shown)
            {
                return string.Join("\n", Toast.Shown);
            }
        }

        public void Dispose()
        {
            // Going home first leaves no screen open on these rooms. One script then removes every
            // player the test recorded.
            Home();
            iApp.Script(string.Join("\n", iPlayers.Select(p => "network remove " + p)));
        }
    }
}
