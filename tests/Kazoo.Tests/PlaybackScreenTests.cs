using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Views;
using Android.Widget;
using KazooAndroid;
using KazooAndroid.Controls;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// Playback from its screens in the launched app: now playing in the footer and fullscreen,
    /// the transport and volume controls, the play queue and the radio presets. Each test makes
    /// its own players, chooses its room from the toolbar's rooms list and removes the players
    /// when it ends.
    /// </summary>
    [Collection("Screens")]
    public class PlaybackScreenTests : IDisposable
    {
        private readonly LaunchedApp iApp;
        private readonly List<string> iPlayers = new List<string>();

        public PlaybackScreenTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        /// <summary>Removes the players the test made.</summary>
        public void Dispose()
        {
            if (iPlayers.Count > 0)
            {
                iApp.Script(string.Join("\n", iPlayers.Select(p => "network remove " + p)));
            }
        }

        [Fact]
        public void TheFooterAndFullscreenShowTheTrackADragSeeksAndRepeatAndShuffleToggle()
        {
            Script(@"network create nowplaying-1 NowPlaying Playlist Radio
network nowplaying-1 playlist insert http://127.0.0.1/one.flac One
network nowplaying-1 playlist insert http://127.0.0.1/two.flac Two");
            ChooseRoom("NowPlaying");
            Click("transport_play");
            Assert.Equal("One", WaitFor(() => Text("nowplaying_title"), t => t == "One"));
            Script(@"network nowplaying-1 info metatext Morning Show
network nowplaying-1 info details 200 1411200 16 44100 true FLAC
network nowplaying-1 time duration 200
network nowplaying-1 time seconds 42");
            Assert.Equal("Morning Show", WaitFor(() => Text("nowplaying_subtitle"), t => t == "Morning Show"));
            Assert.Equal("0:42", WaitFor(() => Text("nowplaying_seconds"), t => t == "0:42"));
            Assert.Equal("3:20", Text("nowplaying_duration"));

            Click("footer_nowplaying");
            WaitFor(() => Top<NowPlayingFullscreenView>(), v => v != null);
            Assert.Equal("One", WaitFor(() => Text("nowplaying_title"), t => t == "One"));
            Assert.Equal("Morning Show", Text("nowplaying_metatext"));
            Assert.Equal("FLAC 44.1 kHz/16 bit 1.4 Mbps", Text("nowplaying_details"));
            Assert.Equal("Two", WaitFor(() => Text("nowplaying_next"), t => t == "Two"));

            // The bar takes the track's scale from the next position the player reports.
            Script("network nowplaying-1 time seconds 43");
            var bar = (SeekBar)V("seek_bar");
            Assert.Equal(200, WaitFor(() => Ui(() => bar.Max), m => m == 200));
            Ui(() => bar.Seek(150));
            Assert.Equal("2:30", WaitFor(() => Text("nowplaying_seconds"), t => t == "2:30"));

            // Repeat and shuffle each show the button that turns them the other way.
            Click("nowplaying_repeat_on");
            Assert.True(WaitFor(() => Shows("nowplaying_repeat_off"), s => s));
            Assert.False(Shows("nowplaying_repeat_on"));
            Click("nowplaying_shuffle_on");
            Assert.True(WaitFor(() => Shows("nowplaying_shuffle_off"), s => s));
            Click("nowplaying_repeat_off");
            Assert.True(WaitFor(() => Shows("nowplaying_repeat_on"), s => s));

            // The next track replaces the metatext of the one before; it has none.
            Click("transport_next");
            Assert.Equal("Two", WaitFor(() => Text("nowplaying_title"), t => t == "Two"));
            Assert.Equal("", WaitFor(() => Text("nowplaying_metatext"), t => t == ""));
            Back();
        }

        [Fact]
        public void TheTransportButtonsOfTheFooterAndFullscreenFollowAndDriveThePlayer()
        {
            Script(@"network create transport-1 Transport Playlist Radio
network transport-1 playlist insert http://127.0.0.1/one.flac One
network transport-1 playlist insert http://127.0.0.1/two.flac Two");
            ChooseRoom("Transport");
            Assert.True(WaitFor(() => Shows("transport_play"), s => s));
            Assert.False(Shows("transport_pause"));

            // The player reports the track it plays; these carry no length, so One's is scripted.
            Click("transport_play");
            Assert.Equal("One", WaitFor(() => Text("nowplaying_title"), t => t == "One"));
            Script("network transport-1 info details 200 1411200 16 44100 true FLAC");
            Assert.True(WaitFor(() => Shows("transport_pause"), s => s));
            Assert.False(Shows("transport_play"));
            Click("transport_pause");
            Assert.True(WaitFor(() => Shows("transport_play"), s => s));
            Click("transport_next");
            Assert.Equal("Two", WaitFor(() => Text("nowplaying_title"), t => t == "Two"));
            Assert.True(WaitFor(() => Shows("transport_stop"), s => s));

            // On the second and last track there is no next one; previous goes back to the first.
            Click("footer_nowplaying");
            WaitFor(() => Top<NowPlayingFullscreenView>(), v => v != null);
            Assert.False(WaitFor(() => Shows("nowplaying_next"), s => !s));
            Click("transport_previous");
            Assert.Equal("Two", WaitFor(() => Text("nowplaying_next"), t => t == "Two"));
            Click("transport_stop");
            Assert.True(WaitFor(() => Shows("transport_play"), s => s));

            // A radio stream cannot pause: stop stands in for pause, and there is no skipping.
            Script(@"network transport-1 product source 1
network transport-1 info details 0 128000 16 44100 false MP3
network transport-1 radio transportstate Playing");
            Assert.True(WaitFor(() => Shows("transport_stop"), s => s));
            Assert.False(Shows("transport_pause"));
            Assert.False(Ui(() => V("transport_next").Enabled));
            Click("transport_stop");
            Assert.True(WaitFor(() => Shows("transport_play"), s => s));
            Back();
        }

        [Fact]
        public void TheVolumeShowsInTheFooterAndThePopUpChangesItAndEachGroupedRoomsVolume()
        {
            Script(@"network create volume-1 Volume Playlist Receiver
network volume-1 volume volume 30
network create volume-2 Listener Playlist Receiver
network volume-2 volume volume 20");
            ChooseRoom("Volume");
            Assert.Equal("30", WaitFor(() => Text("volume_value"), t => t == "30"));

            Click("volume_controls");
            Assert.Equal("30", WaitFor(() => Text("rotary_control_value"), t => t == "30"));
            Click("rotary_up");
            Assert.Equal("31", WaitFor(() => Text("volume_value"), t => t == "31"));
            Click("rotary_down");
            Click("rotary_down");
            Assert.Equal("29", WaitFor(() => Text("rotary_control_value"), t => t == "29"));
            // A tap inside the dial's ring, 15 px off its centre, mutes. The stand-in lays nothing out: the dial
            // gets the single-room pop-up's size (400 x 300 dp, at density 1), as Android's layout pass gives it.
            var rotary = V("volume_rotary_control");
            Ui(() =>
            {
                rotary.Layout(0, 0, 400, 300);
                rotary.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, rotary.Width / 2 + 15, rotary.Height / 2, 0));
                rotary.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, rotary.Width / 2 + 15, rotary.Height / 2, 0));
            });
            Assert.EndsWith("/mute", WaitFor(() => Ui(() => ((PicassoImageView)V("volume_mute")).ImageUrl), u => u.EndsWith("/mute")));
            Script("network volume-1 volume volume 50");
            Assert.Equal("50", WaitFor(() => Text("rotary_control_value"), t => t == "50"));
            Assert.False(Shows("volume_list"));
            Back();

            // The Listener joins the room's group: the pop-up lists the group's, the room's and the Listener's volumes.
            GroupWith("Volume", "Listener");
            Click("volume_controls");
            Assert.True(WaitFor(() => Shows("volume_list"), s => s));
            string[] rooms = WaitFor(() => Items("volume_list"), i => i.Length == 3);
            Assert.Equal("Listener / 20", rooms[2]);
            Click(V("volume_item_up", ItemView("volume_list", 2)));
            Assert.Equal("Listener / 21", WaitFor(() => Items("volume_list")[2], i => i == "Listener / 21"));
            ItemClick("volume_list", 2);
            Assert.Equal("Listener", WaitFor(() => Text("volume_name"), t => t == "Listener"));
            Click("rotary_down");
            Assert.Equal("Listener / 20", WaitFor(() => Items("volume_list")[2], i => i == "Listener / 20"));
            Assert.Equal("Volume / 50", Items("volume_list")[1]);
            Back();
        }

        [Fact]
        public void TheQueueShowsTheTracksByAlbumPlaysMovesDeletesAndIsSavedAsAPhonePlaylist()
        {
            Script(@"network create queue-1 Queue Playlist
network queue-1 playlist insert http://127.0.0.1/1.flac One
network queue-1 playlist insert http://127.0.0.1/2.flac Two
network queue-1 playlist insert http://127.0.0.1/3.flac Three");
            ChooseRoom("Queue");
            Menu(Resource.Id.menu_playlist);
            WaitFor(() => Top<PlaylistView>(), v => v != null);
            Assert.Equal(new[] { "", "One", "Two", "Three" }, WaitFor(() => Items("mymusic_playlist"), i => i.Length == 4));

            ItemClick("mymusic_playlist", 2);
            Assert.True(WaitFor(() => Shows("playlist_item_playing", ItemView("mymusic_playlist", 2)), s => s));
            Assert.False(Shows("playlist_item_playing", ItemView("mymusic_playlist", 1)));

            // One is dragged below Three; the queue opened again has it there.
            Drag("mymusic_playlist", 1, 3);
            Back();
            Menu(Resource.Id.menu_playlist);
            Assert.Equal(new[] { "", "Two", "Three", "One" }, WaitFor(() => Items("mymusic_playlist"), i => i.Length == 4 && i.Last() == "One"));

            // A long press selects Three and starts the selection, a tap adds One; both are removed.
            ItemLongClick("mymusic_playlist", 2);
            ItemClick("mymusic_playlist", 3);
            ActionItem(Resource.Id.playlist_remove);
            Assert.Equal(new[] { "Two" }, WaitFor(() => Items("mymusic_playlist"), i => i.Length == 1));

            Menu(Resource.Id.action_playlistsave);
            Assert.True(WaitFor(() => Shows("task"), s => s));
            Type("task", "Saved Queue");
            Ui(() => ((EditText)V("task")).OnEditorAction(Android.Views.InputMethods.ImeAction.Done));
            Assert.Contains("Saved Queue", WaitFor(() => ShownToasts(), t => t.Contains("Saved Queue")));

            // Cleared, the queue leaves no track playing: the footer shows none.
            Menu(Resource.Id.action_playlistclear);
            Back();
            Assert.Equal("", WaitFor(() => Text("nowplaying_title"), t => t == ""));
        }

        [Fact]
        public void TheRadioTileListsThePresetsAndATappedOnePlaysAndIsMarked()
        {
            Script(@"network create radio-1 RadioRoom Playlist Radio
network radio-1 radio preset 0 http://127.0.0.1/a.mp3 Alpha
network radio-1 radio preset 1 http://127.0.0.1/b.mp3 Beta
network radio-1 info details 200 1411200 16 44100 true FLAC");
            ChooseRoom("RadioRoom");
            ChooseTile("Radio");
            Assert.Equal(new[] { "Alpha", "Beta" }, WaitFor(() => Items("radio_list"), i => i.Length == 2));

            ItemClick("radio_list", 1);
            Assert.True(WaitFor(() => Shows("radio_item_playing", ItemView("radio_list", 1)), s => s));
            Assert.False(Shows("radio_item_playing", ItemView("radio_list", 0)));
            // The stream replaces the details of the track before it.
            Assert.Equal("Beta", WaitFor(() => Text("nowplaying_title"), t => t == "Beta"));
            Assert.True(WaitFor(() => Shows("transport_stop"), s => s));
            Assert.False(Shows("transport_pause"));
        }

        /// <summary>Posts a mocking script; the players it makes are removed when the test ends.</summary>
        private void Script(string aScript)
        {
            iApp.Script(aScript);
            iPlayers.AddRange(Regex.Matches(aScript, @"^network create (\S+)", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
        }

        /// <summary>Chooses a room from the toolbar's rooms list.</summary>
        private static void ChooseRoom(string aRoom)
        {
            WaitFor(() => Top<KazooView>(), k => k != null);
            Click("toolbar_room");
            ItemClick("roomlist", Index("roomlist", aRoom));
            Assert.Equal(aRoom, WaitFor(() => Text("toolbar_room"), t => t == aRoom));
        }

        /// <summary>Chooses a tile of the home screen's drawer.</summary>
        private static void ChooseTile(string aTitle)
        {
            ItemClick("view_drawer_list", Index("view_drawer_list", aTitle));
        }

        /// <summary>Groups aListener with aRoom from the room's group button in the rooms list, then goes back home.</summary>
        private static void GroupWith(string aRoom, string aListener)
        {
            Click("toolbar_room");
            Click(V("room_group", ItemView("roomlist", Index("roomlist", aRoom))));
            ItemClick("group_list", Index("group_list", aListener));
            Back();
            Back();
            Assert.Equal(aRoom + "  +1", WaitFor(() => Text("toolbar_room"), t => t.EndsWith("+1")));
        }

        /// <summary>Where a list shows the item whose first text is aName, once it does.</summary>
        private static int Index(string aList, string aName)
        {
            return Array.IndexOf(WaitFor(() => Items(aList).Select(i => i.Split(" / ")[0]).ToArray(), n => n.Contains(aName)), aName);
        }

        /// <summary>Taps an item of the options menu.</summary>
        private static void Menu(int aItemId)
        {
            Android.App.Activity top = Top();
            Ui(() => top.ClickOptionsItem(aItemId));
            Settle();
        }

        /// <summary>Whether the view shows (in the top screen, or in aRoot).</summary>
        private static bool Shows(string aName, View aRoot = null)
        {
            View view = V(aName, aRoot);
            return view != null && Ui(() => view.Visibility == ViewStates.Visible);
        }

        /// <summary>The view a list shows for an item.</summary>
        private static View ItemView(string aList, int aIndex)
        {
            var list = (AdapterView)V(aList);
            return Ui(() => list.Adapter.GetView(aIndex, null, list));
        }

        /// <summary>Taps an item of the contextual bar showing.</summary>
        private static void ActionItem(int aItemId)
        {
            ActionMode mode;
            lock (ActionMode.Shown)
            {
                mode = ActionMode.Shown.Last(m => m.IsShowing);
            }
            Ui(() => mode.Click(aItemId));
            Settle();
        }

        private static string ShownToasts()
        {
            lock (Toast.Shown)
            {
                return string.Join("\n", Toast.Shown);
            }
        }
    }
}
