using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using KazooAndroid;
using KazooAndroid.Controls;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// The home screen's jobs, done from the launched app's screens: the drawer's tiles, the rooms
    /// list from the toolbar (choosing, standby, rooms coming and going), grouping, inputs and the
    /// Spotify dialog. Each test makes its own players and removes them when it ends.
    /// </summary>
    [Collection("Screens")]
    public class HomeScreenTests : IDisposable
    {
        private const string kStandbyOff = "ic_action_standby";
        private const string kStandbyOn = "ic_action_standby_off";
        private readonly LaunchedApp iApp;
        private readonly List<string> iPlayers = new List<string>();

        public HomeScreenTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        [Fact]
        public void TheDrawerListsTheChosenRoomsTilesAndATileShowsItsPage()
        {
            Create("tiles-1 TilesRoom Playlist Radio Analog");
            ChooseRoom("TilesRoom");

            string[] tiles = WaitFor(() => Names("view_drawer_list"), t => t.Contains("Analog"));
            Assert.Subset(new HashSet<string>(tiles), new HashSet<string> { "Pins", "My Playlists", "Radio", "Analog" });
            Assert.Equal(ViewStates.Gone, V("view_drawer_empty").Visibility);

            // The toolbar's drawer button opens the drawer; a tile chosen there closes it.
            var drawer = (DrawerLayout)V("view_drawer");
            Navigation();
            Assert.True(Ui(() => drawer.IsDrawerOpen(V("view_drawer_container"))));
            int radio = Array.IndexOf(tiles, "Radio");
            ItemClick("view_drawer_list", radio);
            Assert.False(WaitFor(() => Ui(() => drawer.IsDrawerOpen(V("view_drawer_container"))), o => !o));
            KazooView kazoo = Top<KazooView>();
            Assert.IsType<RadioViewModel>(WaitFor(() => ViewModelOf(Ui(() => kazoo.SupportFragmentManager.FindFragmentById(Id("TopLevelNavigationContentLayout")))), v => v is RadioViewModel));
            Assert.Equal(ViewStates.Visible, WaitFor(() => V("drawerListItemSelected", ItemView("view_drawer_list", radio)).Visibility, v => v == ViewStates.Visible));
        }

        [Fact]
        public void TheToolbarsRoomOpensTheRoomsWhereOneIsChosenPutInStandbyAddedAndRemoved()
        {
            Create("rooms-1 RoomA Playlist", "rooms-2 RoomB Playlist");
            ChooseRoom("RoomA");

            Click("toolbar_room");
            int a = WaitForRoom("RoomA");
            int b = WaitForRoom("RoomB");
            Assert.Equal(ViewStates.Visible, V("room_selected", ItemView("roomlist", a)).Visibility);
            Assert.Equal(ViewStates.Gone, V("room_selected", ItemView("roomlist", b)).Visibility);
            Assert.Equal(new[] { a }, CheckedItems("roomlist"));
            ItemClick("roomlist", b);
            Assert.Equal("RoomB", WaitFor(() => Text("toolbar_room"), t => t == "RoomB"));

            // The toolbar's standby button puts the chosen room in standby and takes it out.
            Assert.EndsWith(kStandbyOff, ImageUrl("toolbar_standby"));
            Click("toolbar_standby");
            Assert.EndsWith(kStandbyOn, WaitFor(() => ImageUrl("toolbar_standby"), u => u.EndsWith(kStandbyOn)));
            Click("toolbar_standby");
            Assert.EndsWith(kStandbyOff, WaitFor(() => ImageUrl("toolbar_standby"), u => u.EndsWith(kStandbyOff)));

            // In the list: a room's own standby button, then Standby All.
            Click("toolbar_room");
            a = WaitForRoom("RoomA");
            Click(V("room_standby", ItemView("roomlist", a)));
            Assert.EndsWith(kStandbyOn, WaitFor(() => ImageUrl("room_standby", ItemView("roomlist", a)), u => u.EndsWith(kStandbyOn)));
            Click(V("room_standby", ItemView("roomlist", a)));
            Assert.EndsWith(kStandbyOff, WaitFor(() => ImageUrl("room_standby", ItemView("roomlist", a)), u => u.EndsWith(kStandbyOff)));
            Menu("action_standbyall");
            b = WaitForRoom("RoomB");
            Assert.EndsWith(kStandbyOn, WaitFor(() => ImageUrl("room_standby", ItemView("roomlist", a)), u => u.EndsWith(kStandbyOn)));
            Assert.EndsWith(kStandbyOn, WaitFor(() => ImageUrl("room_standby", ItemView("roomlist", b)), u => u.EndsWith(kStandbyOn)));

            // A room a later script adds shows in the open list, and goes when it is removed; the
            // chosen room stays checked as its row moves.
            Assert.Equal(new[] { b }, CheckedItems("roomlist"));
            Create("rooms-3 RoomA2 Playlist");
            Assert.Equal(b, WaitForRoom("RoomA2"));
            Assert.Equal(new[] { b + 1 }, WaitFor(() => CheckedItems("roomlist"), c => c.SequenceEqual(new[] { b + 1 })));
            Remove("rooms-3");
            Assert.DoesNotContain("RoomA2", WaitFor(() => Names("roomlist"), r => !r.Contains("RoomA2")));
            Assert.Equal(new[] { b }, WaitFor(() => CheckedItems("roomlist"), c => c.SequenceEqual(new[] { b })));
            Back();
        }

        [Fact]
        public void ARoomsGroupButtonOpensTheGroupScreenWhereRoomsJoinAndLeave()
        {
            Create("group-1 GroupKitchen Playlist", "group-2 GroupLounge Playlist Receiver", "group-3 GroupHall Playlist Receiver");
            ChooseRoom("GroupKitchen");

            // The home screen shows what changed while it was hidden when it comes back.
            int lounge = OpenGroup("GroupKitchen", "GroupLounge");
            Assert.False(InGroup(lounge));
            ItemClick("group_list", lounge);
            Assert.True(WaitFor(() => InGroup(lounge), g => g));
            Back();
            Back();
            Assert.Equal("GroupKitchen  +1", WaitFor(() => Text("toolbar_room"), t => t.EndsWith("+1")));

            lounge = OpenGroup("GroupKitchen", "GroupLounge");
            ItemClick("group_list", lounge);
            Assert.False(WaitFor(() => InGroup(lounge), g => !g));

            // Group all takes every room that can join (and hides itself); ungroup all lets them go.
            int hall = Array.IndexOf(Names("group_list"), "GroupHall");
            Click("group_all");
            Assert.True(WaitFor(() => InGroup(lounge) && InGroup(hall), g => g));
            Assert.Equal(ViewStates.Gone, WaitFor(() => V("group_all").Visibility, v => v == ViewStates.Gone));
            Click("ungroup_all");
            Assert.False(WaitFor(() => InGroup(lounge) || InGroup(hall), g => !g));
            Assert.Equal(ViewStates.Visible, WaitFor(() => V("group_all").Visibility, v => v == ViewStates.Visible));
            Back();
            Back();
            Assert.Equal("GroupKitchen", WaitFor(() => Text("toolbar_room"), t => t == "GroupKitchen"));
        }

        [Fact]
        public void TheInputsTileListsTheRoomsHiddenInputsAndTappingOneSelectsIt()
        {
            Create("inputs-1 InputsRoom Playlist");
            iApp.Script("network inputs-1 product sourcexml <SourceList>"
                + "<Source><Name>Playlist</Name><Type>Playlist</Type><Visible>true</Visible><SystemName>Playlist</SystemName></Source>"
                + "<Source><Name>Phono</Name><Type>Analog</Type><Visible>false</Visible><SystemName>Phono</SystemName></Source>"
                + "<Source><Name>Optical</Name><Type>Digital</Type><Visible>false</Visible><SystemName>Optical</SystemName></Source></SourceList>");
            ChooseRoom("InputsRoom");

            ItemClick("view_drawer_list", Array.IndexOf(WaitFor(() => Names("view_drawer_list"), t => t.Contains("Inputs")), "Inputs"));
            string[] inputs = { "Phono", "Optical" };
            Assert.Equal(inputs, WaitFor(() => Names("inputs_list"), i => i.SequenceEqual(inputs)));
            Assert.Equal(ViewStates.Gone, V("input_playing", ItemView("inputs_list", 1)).Visibility);
            ItemClick("inputs_list", 1);
            Assert.Equal(ViewStates.Visible, WaitFor(() => V("input_playing", ItemView("inputs_list", 1)).Visibility, v => v == ViewStates.Visible));
        }

        [Fact]
        public void TheSpotifyTileShowsItsDialogWhoseButtonsOpenTheStoreTheHelpPageAndClose()
        {
            Create("spotify-1 SpotifyRoom Playlist Spotify");
            ChooseRoom("SpotifyRoom");
            int spotify = Array.IndexOf(WaitFor(() => Names("view_drawer_list"), t => t.Contains("Spotify")), "Spotify");

            // The Spotify app is not installed here, so opening it opens its store page.
            Assert.Equal("market://details?id=com.spotify.music", Opened(spotify, "btn_spotify_learn_open"));
            Assert.Equal("market://details?id=com.spotify.music", Opened(spotify, "btn_spotify_get"));
            Assert.Equal("https://spotify.com/connect", Opened(spotify, "btn_spotify_learn_more"));
            Assert.Null(Opened(spotify, "btn_spotify_close"));

            // Back closes the dialog, and the home screen stays.
            ItemClick("view_drawer_list", spotify);
            Assert.NotNull(WaitFor(() => V("btn_spotify_close"), v => v != null));
            Back();
            Assert.Null(WaitFor(() => V("btn_spotify_close"), v => v == null));
            Assert.IsType<KazooView>(Top());
        }

        /// <summary>Taps the Spotify tile, then the dialog's button; gives the link that opened, if any, once the dialog has closed.</summary>
        private static string Opened(int aTile, string aButton)
        {
            int started = StartedIntents().Length;
            ItemClick("view_drawer_list", aTile);
            Click(aButton);
            Assert.Null(WaitFor(() => V("btn_spotify_close"), v => v == null));
            return StartedIntents().Skip(started).SingleOrDefault();
        }

        private static string[] StartedIntents()
        {
            lock (Context.StartedIntents)
            {
                return Context.StartedIntents.Select(i => i.DataString).ToArray();
            }
        }

        /// <summary>Posts "network create" for each player, and removes it when the test ends.</summary>
        private void Create(params string[] aPlayers)
        {
            iApp.Script(string.Join("\n", aPlayers.Select(p => "network create " + p)));
            iPlayers.AddRange(aPlayers.Select(p => p.Split(' ')[0]));
        }

        private void Remove(string aPlayer)
        {
            iApp.Script("network remove " + aPlayer);
            iPlayers.Remove(aPlayer);
        }

        /// <summary>Opens the group screen from the room's group button in the rooms list; gives the index there of a room that can join.</summary>
        private static int OpenGroup(string aRoom, string aListener)
        {
            Click("toolbar_room");
            Click(V("room_group", ItemView("roomlist", WaitForRoom(aRoom))));
            return Array.IndexOf(WaitFor(() => Names("group_list"), r => r.Contains(aListener)), aListener);
        }

        private static bool InGroup(int aIndex) => ImageUrl("group_item_check", ItemView("group_list", aIndex)).EndsWith("ic_action_checkbox_check");

        private static int[] CheckedItems(string aList)
        {
            var list = (AbsListView)V(aList);
            return Ui(() => Enumerable.Range(0, list.Count).Where(list.IsItemChecked).ToArray());
        }

        private static string ImageUrl(string aName, View aRoot = null) => Ui(() => ((PicassoImageView)V(aName, aRoot)).ImageUrl);

        public void Dispose()
        {
            Home();
            if (iPlayers.Count > 0)
            {
                iApp.Script(string.Join("\n", iPlayers.Select(p => "network remove " + p)));
            }
        }
    }
}
