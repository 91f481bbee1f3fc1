/*
 * Checks the common ground under the screens of the shared LaunchedApp: choosing a room, tabbed
 * screens that open on their first page, and the volume pop-up. The test scripts a room, a server
 * and one track, walks from the home screen through rooms, settings and My Music, and opens the
 * footer's volume pop-up. ShownPage waits until the pager's current fragment is resumed and
 * mounted and its view model no longer suspended, then hands that view model back for a type
 * check. The finally removes the scripted devices so the other screen tests do not see them.
 */
using System;
using System.Linq;
using Kazoo.Core;
using Kazoo.Core.ViewModels.Types;
using KazooAndroid;
using MvvmCross.Binding.Droid.Views;
using Xunit;
using static Kazoo.Tests.LaunchedApp;
using Fragment = Android.Support.V4.App.Fragment;
using FragmentManager = Android.Support.V4.App.FragmentManager;

namespace Kazoo.Tests
{
    /// <summary>
    /// What stands under every screen: from the host example's start, a tabbed screen opens
    /// with its first tab page showing, and a pop-up opens.
    /// </summary>
    [Collection("Screens")]
    public class ScreenBasicsTests
    {
        /// <summary>
        /// A player in the Den with Playlist and Radio sources, a media server in the Den, and one
        /// track on that server; the lines run as one script.
        /// </summary>
        private const string kScript = "network create den-1 Den Playlist Radio\n"
            + "network createserver den-server-1 Den Server\n"
            + "network den-server-1 mediaendpoint track Artist Album http://127.0.0.1/den-one.flac One";

        private readonly LaunchedApp iApp;

        public ScreenBasicsTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        [Fact]
        public void SettingsAndAMyMusicTileOpenOnTheirFirstTabPageAndTheFootersVolumeOpensItsPopUp()
        {
            KazooView kazoo = Top<KazooView>();
            var home = (KazooViewModel)kazoo.ViewModel;
            iApp.Script(kScript);
            try
            {
                Ui(() => home.CommandRooms.Execute(null));
                // WaitFor waits until a row starting with "Den" is listed, and FindIndex then
                // gives that row's position for the click.
                ItemClick("roomlist", Array.FindIndex(WaitFor(() => Items("roomlist"), i => i.Any(r => r.StartsWith("Den"))), r => r.StartsWith("Den")));
                // Choosing a room brings the home screen back to the top.
                Assert.Same(kazoo, WaitFor(() => Top(), a => a == kazoo));

                Ui(() => home.CommandSettings.Execute(null));
                var settings = WaitFor(() => Top<SettingsTabbedView>(), s => s != null);
                Assert.IsType<SettingsAppTabViewModel>(ShownPage(settings.SupportFragmentManager));
                Assert.StartsWith("Version", Text("VersionTextView"));
                Back();

                // My Music opens as a fragment inside the home screen, so it is looked up in the
                // home screen's fragment manager and its tab pages in its own child manager.
                Ui(() => home.CommandSet.Execute(home.Tiles.First(t => t.Title == "My Music")));
                var myMusic = WaitFor(() => Ui(() => kazoo.SupportFragmentManager.Fragments.OfType<MyMusicTabbedView>().FirstOrDefault()), f => f != null);
                Assert.IsType<MyMusicListViewModel>(ShownPage(myMusic.ChildFragmentManager));
                var albums = (MvxGridViewWithHeader)V("mymusic_grid");
                // The play options live in the grid's header view, so the lookup is made inside
                // that header.
                Assert.NotNull(V("play_options", Ui(() => albums.HeaderView)));

                var volume = (VolumeControlFooterViewModel)ViewModelOf(Ui(() => kazoo.SupportFragmentManager.Fragments.OfType<VolumeControlFooterView>().Single()));
                // The pop-up is opened only once the footer reports a volume for the room.
                Assert.True(WaitFor(() => volume.HasVolume, h => h));
                Ui(() => volume.CommandOpen.Execute(null));
                Assert.NotNull(WaitFor(() => V("volume_rotary_control"), v => v != null));
                var popUp = (ISuspendableViewModel)ViewModelOf(Ui(() => kazoo.SupportFragmentManager.Fragments.OfType<VolumeView>().Single()));
                // WaitFor hands back the last value it saw, so Assert.False holds only if the
                // pop-up's view model did become unsuspended.
                Assert.False(WaitFor(() => popUp.IsSuspended, s => !s));
                Back();
                Assert.Null(WaitFor(() => V("volume_rotary_control"), v => v == null));
                // Dismissed, the pop-up leaves its view model suspended.
                Assert.True(WaitFor(() => popUp.IsSuspended, s => s));
            }
            finally
            {
                iApp.Script("network remove den-1\nnetwork remove den-server-1");
            }
        }

        /// <summary>The view model of the tab page the screen's pager shows, once its fragment is resumed and its view model too.</summary>
        private static object ShownPage(FragmentManager aManager)
        {
            // The current page is the fragment held under the pager's id; polling waits until it
            // exists and is resumed, and its view's parent must be the pager itself, which shows
            // that the page is mounted there.
            int pager = Id("viewpager");
            Fragment page = WaitFor(() => Ui(() => aManager.FindFragmentById(pager)), f => f != null && Ui(() => f.IsResumed));
            Assert.NotNull(page);
            Assert.Same(V("viewpager"), Ui(() => page.View.Parent));
            var viewModel = ViewModelOf(page);
            // A page whose view model is still suspended is not counted as shown, so this waits
            // until the page's view model is live.
            Assert.False(WaitFor(() => ((ISuspendableViewModel)viewModel).IsSuspended, s => !s));
            return viewModel;
        }
    }
}
