/*
 * Drives the settings screens of the shared LaunchedApp: app and privacy settings, media servers,
 * services, firmware updates, support tickets, registration, news and app updates. Small helpers
 * open settings from the home toolbar, switch tabs, read notice texts, follow links in web views
 * and read the settings.json the app writes. Changes are checked on screen, in the saved file and
 * in the app's model or outside state. Each test sets back what it changed and removes its
 * scripted players in a finally, because every screen test shares one app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Support.Design.Widget;
using Android.Webkit;
using Android.Widget;
using CyreTro.Net.ControlPoint;
using Kazoo.Core;
using Kazoo.Core.Models;
using KazooAndroid;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using Newtonsoft.Json.Linq;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// Settings, firmware updates, support tickets, registration, news and app updates, done from
    /// their screens in the launched app.
    /// </summary>
    [Collection("Screens")]
    public class SettingsScreenTests
    {
        private readonly LaunchedApp iApp;

        public SettingsScreenTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        /// <summary>
        /// Waits until the home screen is on top and returns it.
        /// </summary>
        private static KazooView Home() => WaitFor(() => Top<KazooView>(), h => h != null);

        /// <summary>Opens the settings page from the home screen's toolbar, on its App tab.</summary>
        private static void OpenSettings()
        {
            Home();
            Click("toolbar_settings");
            // The verboselogging box exists only on the App tab, so its appearance marks the
            // settings page as ready.
            WaitFor(() => V("verboselogging"), v => v != null);
        }

        /// <summary>
        /// A view that is not found counts as not showing.
        /// </summary>
        private static bool Showing(string aName) => Ui(() => V(aName)?.Visibility == Android.Views.ViewStates.Visible);

        private static void Tab(string aTitle)
        {
            var tabs = (TabLayout)WaitFor(() => V("tabs"), v => v != null);
            // The tab is matched by its TextView text; First throws when no tab carries that
            // title, which fails the test.
            Click(Ui(() => Enumerable.Range(0, tabs.ChildCount).Select(tabs.GetChildAt).First(v => (v as TextView)?.Text == aTitle)));
        }

        /// <summary>The texts of every notice shown so far, one string a notice.</summary>
        private static string[] Notices() => Ui(() => PopupWindow.Shown.Select(p => string.Join(" / ", Texts(p.ContentView))).ToArray());

        /// <summary>Follows a link in a web page, as a tap in it would.</summary>
        private static void Navigate(string aWebView, string aUrl)
        {
            // LoadUrl stands in for a tap on a link, and Settle lets the page's handling of that
            // link finish before the test goes on.
            var web = (WebView)WaitFor(() => V(aWebView), v => v != null);
            Ui(() => web.LoadUrl(aUrl));
            Settle();
        }

        private static string Url(string aWebView) => Ui(() => (V(aWebView) as WebView)?.Url);

        /// <summary>The settings file as the app last wrote it (null while it is being written).</summary>
        private static JObject Saved(string aFile)
        {
            // A file that is half written fails to open or to parse; returning null lets WaitFor
            // poll again, and callers read the result null-safely.
            try
            {
                return JObject.Parse(File.ReadAllText(aFile));
            }
            catch (Exception e) when (e is IOException || e is Newtonsoft.Json.JsonException)
            {
                return null;
            }
        }

        /// <summary>
        /// The feed overrides are read from the app's model, resolved through Mvx on the UI thread.
        /// </summary>
        private static IFeedOverrides FeedOverrides() => Ui(() => Mvx.Resolve<IModel>().FeedOverrides.Value);

        [Fact]
        public void AppSettingsChangeAndAreKeptAndAFeedOverrideThatIsNoAddressIsRefused()
        {
            // The feed address served by the test services, typed into the FeedOverride field
            // below.
            string feed = iApp.Services.UriOf("feed") + "overrides.json";
            // Settings open over a tile's page, which shows again after them.
            iApp.Script("network create settings-room-1 SettingsRoom Playlist Radio\nnetwork settings-room-1 radio preset 0 http://127.0.0.1/a.mp3 Station");
            ChooseRoom("SettingsRoom");
            // The Radio page is opened before settings so the test can check afterwards that it
            // shows again.
            ItemClick("view_drawer_list", Array.IndexOf(WaitFor(() => Names("view_drawer_list"), t => t.Contains("Radio")), "Radio"));
            WaitFor(() => Items("radio_list"), i => i.Length == 1);
            OpenSettings();
            Type("FeedOverride", feed);
            // The registration endpoint turns into a local address only once the typed feed has
            // been fetched and applied.
            Assert.StartsWith(iApp.Services.BaseUri.ToString(), WaitFor(FeedOverrides, f => f.RegistrationServiceEndpoint?.StartsWith("http://127.0.0.1") == true).RegistrationServiceEndpoint);
            Click("verboselogging");
            Click("beta");
            // Position 1 of the autolock spinner is the one later read back as "Always".
            Ui(() => ((MvxSpinner)V("autolock")).SetSelection(1));
            Back();
            Assert.NotNull(Top<KazooView>());
            // After Back the home screen's content slot must again hold the Radio page, with its
            // one station.
            Assert.IsType<RadioViewModel>(Ui(() => ViewModelOf(Top<KazooView>().SupportFragmentManager.FindFragmentById(Id("TopLevelNavigationContentLayout")))));
            Assert.Equal(new[] { "Station" }, Items("radio_list"));
            // The player is removed at this point; the rest of the test reads only settings.
            iApp.Script("network remove settings-room-1");

            OpenSettings();
            Assert.Equal(feed, Text("FeedOverride"));
            Assert.True(Ui(() => ((CheckBox)V("verboselogging")).Checked && ((CheckBox)V("beta")).Checked));
            Assert.Equal("Always", Items("autolock")[Ui(() => ((MvxSpinner)V("autolock")).SelectedItemPosition)]);
            // Single fails if the app has written no settings file or more than one.
            string settings = Directory.GetFiles(iApp.Folder, "settings.json", SearchOption.AllDirectories).Single();
            // The wait is on AutoLock alone; the tuple then compares all four saved values at
            // once, so a mismatch shows them side by side.
            JObject saved = WaitFor(() => Saved(settings), j => (int?)j?["AutoLock"] == (int)EAutoLock.Always);
            Assert.Equal((feed, true, true, (int)EAutoLock.Always), ((string)saved["FeedOverride"], (bool)saved["VerboseLogging"], (bool)saved["BetaUpdates"], (int)saved["AutoLock"]));

            // The code keeps the overrides it has when the address cannot be parsed, once the typing settles.
            Type("FeedOverride", "not an address");
            // 1500 ms gives the typing time to settle before the overrides are checked.
            Settle(1500);
            // The overrides are still the ones taken from the local feed.
            Assert.StartsWith(iApp.Services.BaseUri.ToString(), FeedOverrides().RegistrationServiceEndpoint);

            // Empty feed, both boxes unticked and spinner position 0 set the settings back for the
            // tests that follow.
            Type("FeedOverride", "");
            Click("verboselogging");
            Click("beta");
            Ui(() => ((MvxSpinner)V("autolock")).SetSelection(0));
            Back();
        }

        [Fact]
        public void ThePrivacyTabsBoxesAreTickedAndUntickingOneIsKeptAndFollowedByTheApp()
        {
            OpenSettings();
            Tab("Privacy");
            // The boxes can be missing while the tab loads, hence the null-safe checks; both start
            // ticked.
            Assert.True(WaitFor(() => Ui(() => (V("sendanonymousstatistics") as CheckBox)?.Checked == true && ((CheckBox)V("sendcrashreports")).Checked), c => c));
            Click("sendanonymousstatistics");
            // Unticking statistics switches AppCenter off, which is polled until it reports so.
            Assert.False(WaitFor(() => Microsoft.AppCenter.AppCenter.IsEnabledAsync().Result, e => !e));
            string settings = Directory.GetFiles(iApp.Folder, "settings.json", SearchOption.AllDirectories).Single();
            // The saved file must also hold SendAnonymousStatistics false.
            Assert.False((bool)WaitFor(() => Saved(settings), j => (bool?)j?["SendAnonymousStatistics"] == false)["SendAnonymousStatistics"]);
            Back();

            OpenSettings();
            Tab("Privacy");
            // The wait is only for the box to exist; the unticked state must have survived
            // reopening settings.
            Assert.False(WaitFor(() => Ui(() => (V("sendanonymousstatistics") as CheckBox)?.Checked), c => c != null));
            Click("sendanonymousstatistics");
            // Ticking the box again enables AppCenter once more, checked here with no wait.
            Assert.True(Microsoft.AppCenter.AppCenter.IsEnabledAsync().Result);
            Back();
        }

        [Fact]
        public void TheMediaServersTabChoosesTheServersMyMusicOffersAndShowsAGoneOneAsUnavailable()
        {
            // One room and two media servers, so that only the second server's choice changes.
            iApp.Script("network create servers-room-1 ServersRoom Playlist\nnetwork createserver media-server-1 Server One\nnetwork createserver media-server-2 Server Two");
            try
            {
                ChooseRoom("ServersRoom");
                // The drawer lists Server Two under My Music before any change is made.
                WaitFor(() => Names("view_drawer_list"), t => t.Contains("My Music") && Items("view_drawer_list").Contains("My Music / Server Two"));
                string settings = Directory.GetFiles(iApp.Folder, "settings.json", SearchOption.AllDirectories).Single();
                // The first pass, with false, unticks Server Two, which is shown ticked; the
                // second pass ticks it again, so the test ends with the choice it found.
                foreach (bool selected in new[] { false, true })
                {
                    OpenSettings();
                    Tab("Media Servers");
                    int two = Array.IndexOf(WaitFor(() => Items("media_endpoints"), i => i.Contains("Server One") && i.Contains("Server Two")), "Server Two");
                    Assert.Equal(!selected, Ui(() => ((CheckBox)ItemView("media_endpoints", two)).Checked));
                    ItemClick("media_endpoints", two);
                    Assert.Equal(selected, WaitFor(() => Ui(() => ((CheckBox)ItemView("media_endpoints", two)).Checked), c => c == selected));
                    // The saved SelectedMediaServers entry for media-server-2 must carry the same
                    // Selected value as the box.
                    Assert.Equal(selected, (bool)WaitFor(() => Saved(settings), j => (bool?)j?["SelectedMediaServers"]?.FirstOrDefault(m => (string)m["Id"] == "media-server-2")?["Selected"] == selected)
                        ["SelectedMediaServers"].First(m => (string)m["Id"] == "media-server-2")["Selected"]);
                    Back();
                    // Back on the home screen the drawer offers Server Two only while it is
                    // chosen; Server One stays listed throughout.
                    Assert.Equal(selected, WaitFor(() => Items("view_drawer_list").Contains("My Music / Server Two"), t => t == selected));
                    Assert.Contains("My Music / Server One", Items("view_drawer_list"));
                }

                // A chosen server that leaves the network is still listed, marked as unavailable.
                iApp.Script("network remove media-server-2");
                OpenSettings();
                Tab("Media Servers");
                Assert.Contains("Server Two (Media server unavailable)", WaitFor(() => Items("media_endpoints"), i => i.Contains("Server Two (Media server unavailable)")));
                Back();
            }
            finally
            {
                iApp.Script("network remove servers-room-1\nnetwork remove media-server-1");
            }
        }

        [Fact]
        public void TheServicesTabListsAMockPlayerAsNotAssociatedWithTheCloud()
        {
            iApp.Script("network create cloud-1 CloudRoom Playlist");
            try
            {
                OpenSettings();
                Tab("Services");
                // Rows read as manufacturer, id and association state.
                Assert.Contains("Mock / cloud-1 / NotAssociated", WaitFor(() => Items("list"), i => i.Contains("Mock / cloud-1 / NotAssociated")));
                Back();
            }
            finally
            {
                iApp.Script("network remove cloud-1");
            }
        }

        [Fact]
        public void TheFirmwareUpdatesTabUpdatesOneStandInPlayerAndTheOtherFails()
        {
            using (var folder = new TempFolder())
            {
                string file = Path.Combine(folder.Path, "players.json");
                // Two players at the same version offering the same update, the second marked to
                // fail it.
                File.WriteAllText(file, "[{\"Room\":\"Hall\",\"Name\":\"Main\",\"Model\":\"Stand-in DS\",\"Version\":\"4.1.0\",\"Update\":\"4.2.0\"},"
                    + "{\"Room\":\"Study\",\"Name\":\"Main\",\"Model\":\"Stand-in DS\",\"Version\":\"4.1.0\",\"Update\":\"4.2.0\",\"Fails\":true}]");
                IList<StandInPlayer> players = StandInPlayer.Read(file);
                try
                {
                    foreach (StandInPlayer player in players)
                    {
                        // Announce makes each player visible to the app; the finally withdraws
                        // them whether or not the test passes.
                        player.Announce();
                    }
                    OpenSettings();
                    Tab("Firmware Updates");
                    Assert.Equal(new[] { "Hall / Stand-in DS / 4.2.0 / More info", "Study / Stand-in DS / 4.2.0 / More info" },
                        WaitFor(() => Items("device_update_list"), i => i.Length == 2));

                    // One tap updates both players; the results differ only by the Fails flag.
                    Click("update_all_devices");
                    // The updated player's row tells of its success until the list, refreshed at most once a second, drops it.
                    Assert.Equal("Hall / Stand-in DS / Update successful! / More info",
                        WaitFor(() => Items("device_update_list"), i => i.Length != 2 || !i[0].Contains("4.2.0"))[0]);
                    // Both outcomes are awaited as notices for up to 30 seconds before the texts
                    // are checked.
                    string[] notices = WaitFor(Notices, n => n.Contains("Updated standin-1") && n.Contains("Failed to update standin-2"), 30000);
                    Assert.Contains("Failed to update standin-2", notices);
                    // Back dismisses the notice showing on top, over the tab, which stays.
                    PopupWindow notice = Ui(() => PopupWindow.Shown.Last(p => p.IsShowing));
                    // Back here dismisses the notice on top and leaves the Firmware Updates tab
                    // showing.
                    Back();
                    Assert.False(notice.IsShowing);
                    // Only the first player moved to the new version; the failed one keeps its old
                    // one.
                    Assert.Equal(("4.2.0", "4.1.0"), (players[0].SoftwareVersion, players[1].SoftwareVersion));
                    // The updated player offers nothing more and leaves the list; the failed one still offers its update.
                    Assert.Equal("Study", WaitFor(() => Items("device_update_list"), i => i.Length == 1, 30000).Single().Split(" / ")[0]);
                    // Back dismisses any notice still showing, then leaves the settings.
                    LaunchedApp.Home();
                }
                finally
                {
                    // Withdraw runs for every player read, even when an assert above has failed.
                    foreach (StandInPlayer player in players)
                    {
                        player.Withdraw();
                    }
                }
            }
        }

        [Fact]
        public void AProblemTicketIsRequestedFromTheAppTabAndAMockErrorShowsTheFailure()
        {
            // The application quality is set for this test and set back to ePublic at its end.
            iApp.Script("autoupdate currentapplicationquality eGold");
            OpenSettings();
            Click("action_request_ticket");
            Click("action_create_problem_ticket");
            Type("NameForename", "Ann");
            Type("NameSurname", "Lee");
            Type("NameEmail", "ann@example.com");
            Type("NameComments", "");
            // With the comments empty, submit stays disabled even though every name field is
            // filled.
            Assert.False(Ui(() => V("action_submit_ticket").Enabled));

            Type("NameComments", "No sound in the hall");
            Click("action_submit_ticket");
            // The ticketing error is scripted after the submit; the label shows its text and the
            // button changes to Retry.
            iApp.Script("ticketing error Offline");
            Assert.Equal("Offline", WaitFor(() => Texts(V("create_ticket_error_label")).SingleOrDefault(), t => t != null));
            Assert.Equal("Retry", Text("action_submit_ticket"));

            Click("action_submit_ticket");
            iApp.Script("ticketing success 42");
            // A scripted success shows the ticket number on the finished page, whose button leads
            // back to settings.
            Assert.Equal("42", WaitFor(() => Text("ticket_created"), t => t != null));
            Click("action_submit_ticket_finished");
            Assert.NotNull(WaitFor(() => Top<SettingsTabbedView>(), t => t != null));
            Back();
            iApp.Script("autoupdate currentapplicationquality ePublic");
        }

        [Fact]
        public void RegisterShowsTheRegistrationPageAndTheTimedNoticeFollowsAndBothClose()
        {
            iApp.Script("network create register-1 RegisterRoom Playlist");
            try
            {
                OpenSettings();
                Click("action_register");
                // The check-in time is two seconds ahead in UTC, formatted with "r" as RFC 1123.
                string nextCheckin = DateTime.UtcNow.AddSeconds(2).ToString("r");
                // The scripted reply carries the callback page and the time of the next check-in.
                iApp.Script("registration post {\"callback\":\"http://127.0.0.1/register\",\"nextCheckin\":\"" + nextCheckin + "\"}");
                Assert.Equal("http://127.0.0.1/register", WaitFor(() => Url("web_register"), u => u != null));
                // Following thanks and then close ends the registration page and returns to
                // settings.
                Navigate("web_register", "http://127.0.0.1/register/thanks");
                Navigate("web_register", "http://127.0.0.1/register/close");
                Assert.NotNull(WaitFor(() => Top<SettingsTabbedView>(), t => t != null));
                Back();

                // the contact the reply's nextCheckin timed
                iApp.Script("registration post {\"callback\":\"http://127.0.0.1/notice\"}");
                Assert.Equal("http://127.0.0.1/notice", WaitFor(() => Url("WebView"), u => u != null));
                // Maybe-later then close shuts the notice, so "WebView" no longer reports a URL.
                Navigate("WebView", "http://127.0.0.1/notice/maybe-later");
                Navigate("WebView", "http://127.0.0.1/notice/close");
                Assert.Null(WaitFor(() => Url("WebView"), u => u == null));
            }
            finally
            {
                iApp.Script("network remove register-1");
            }
        }

        [Fact]
        public void TheNewsItemOfTheFeedShowsOnTheHomeScreenOpensItsPageAndIsDismissed()
        {
            OpenSettings();
            // The local feed is set so that its news item is the one shown.
            Type("FeedOverride", iApp.Services.UriOf("feed") + "overrides.json");
            Back();
            Home();

            // The app shows news from 30 s after its start.
            Assert.True(WaitFor(() => Showing("newsitem_available"), s => s, 45000));
            Assert.Equal("The new app is out for your computer.", Text("newsitem_text"));
            Click("newsitem_text");
            // The news page opens in "WebView" with a dontcache query appended to its address.
            Assert.StartsWith("https://www.vendor.example/news/spring-desktop?dontcache=", WaitFor(() => Url("WebView"), u => u != null));
            Click("newsitem_close");
            Assert.False(WaitFor(() => Showing("newsitem_available"), s => !s));

            OpenSettings();
            // Clearing the feed override sets the settings back for later tests.
            Type("FeedOverride", "");
            Back();
        }

        [Fact]
        public void AnAvailableAppUpdateOpensItsDialogWithTheVersionAndItsButtonOpensTheStore()
        {
            // The scripted update offers version 9.9.9, which the dialog text must name.
            iApp.Script("autoupdate available true Kazoo 9.9.9");
            try
            {
                Home();
                Assert.True(WaitFor(() => Showing("update_available"), s => s));
                Click("update_available");
                Assert.Equal("Version 9.9.9 of the app is available.", WaitFor(() => Text("update_text"), t => t != null));

                Click("UpdateButton");
                // The started intents are recorded on Context; the last one must carry the app's
                // store page.
                Assert.Equal("market://details?id=uk.co.peldevio.kazoo", Ui(() => Context.StartedIntents.Last().Data.ToString()));
                Back();
            }
            finally
            {
                // Runs even after a failed assert, so no later test sees an update on offer.
                iApp.Script("autoupdate available false");
            }
        }
    }
}
