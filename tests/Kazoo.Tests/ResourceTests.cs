/*
 * Checks the Resource class that aapt generates, and the strings and menus the launched app
 * resolves. ResourceTests works by reflection alone, with no running app. AppResourceTests joins
 * the "Screens" collection, so it shares one LaunchedApp with the other screen tests and drives
 * the UI through its statically imported helpers. Ui runs work on the UI thread, and WaitFor polls
 * until a condition holds. Each screen test returns to where it began and removes any player it
 * scripted, because later tests see the same app.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.Views;
using Kazoo.Core;
using KazooAndroid;
using Xunit;
using static Kazoo.Tests.LaunchedApp;

namespace Kazoo.Tests
{
    /// <summary>
    /// 007's Resource class: the ids aapt makes from Resources/ beside those of the first commit.
    /// </summary>
    public class ResourceTests
    {
        [Fact]
        public void MadeIdsJoinTheFirstCommitOnesWithoutSharingAValue()
        {
            // Two ids are pinned to exact values, so a regeneration that moves them fails here.
            Assert.Equal(0x7f08014c, Resource.Id.toolbar);
            Assert.Equal(0x7f0a008f, Resource.Layout.ShowUpdateView);
            Assert.NotEqual(0, Resource.Layout.AddToView);
            // The GridView styleable must carry exactly two attribute entries.
            Assert.Equal(2, Resource.Styleable.GridView.Length);

            // Styleable is left out because its fields include int arrays, which the cast to int
            // would reject; every other nested type's public static fields are int ids.
            var ids = typeof(Resource).GetNestedTypes().Where(t => t != typeof(Resource.Styleable))
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)).Select(f => (int)f.GetValue(null)).ToList();
            // A shared value makes Distinct shorter than the full list, e.g. ten fields with one
            // repeated value give 10 against 9.
            Assert.Equal(ids.Count, ids.Distinct().Count());
        }
    }

    /// <summary>
    /// 007's strings and menus as the launched app reads them: what the code and the core ask for is there.
    /// </summary>
    [Collection("Screens")]
    public class AppResourceTests
    {
        private readonly LaunchedApp iApp;

        public AppResourceTests(LaunchedApp aApp)
        {
            iApp = aApp;
        }

        [Fact]
        public void EveryStringTheCodeAsksForResolves()
        {
            // the core's key constants that name an app string (tabs, tiles, moments ...), and the keys it writes inline
            var names = typeof(Resource.String).GetFields().Select(f => f.Name).ToHashSet();
            // Keeps only the const string fields of Kazoo.Core namespaces whose value names a
            // Resource.String field, so unrelated constants drop out; keys the code writes inline
            // are added by hand after them.
            var keys = typeof(KazooViewModel).Assembly.GetTypes().Where(t => t.Namespace?.StartsWith("Kazoo.Core") == true)
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                .Where(f => f.IsLiteral && f.FieldType == typeof(string)).Select(f => (string)f.GetRawConstantValue()).Where(names.Contains)
                .Concat(new[] { "DeviceUpdateFailed", "DeviceUpdateSuccess", "DeviceUpdateNotification", "cancel", "replace", "replace_pin",
                    "replace_pin_confirmation_body", "pins_unavailable_header_not_supported", "pins_unavailable_header_no_room",
                    "pins_unavailable_message_not_supported", "device_updates_all_systems_unsupported_konfig_prompt",
                    "device_updates_pre_davaar_80_konfig_prompt", "device_updates_progress_updating", "device_updates_progress_success",
                    "device_updates_progress_failed", "device_updates_update_all_normal", "device_updates_update_all_busy" }).ToList();
            // Guards against a reflection scan that finds nothing, which would otherwise let the
            // empty-check below pass.
            Assert.Contains("tab_genres", keys);
            var provider = new LocalisedTextProvider();
            // Passing Assert.Empty the failing keys themselves puts every unresolved key in the
            // failure message.
            Assert.Empty(keys.Where(k => string.IsNullOrEmpty(provider.Text(k, null))));

            // the notices' table (Custom carries its own text), and the master volume's name by its numeric id
            Assert.Empty(Enum.GetValues<EMessageNotification>().Where(m => m != EMessageNotification.Custom && string.IsNullOrEmpty(Messages.Get(m))));
            // Given true and "Main", the converter returns "Master Volume" rather than the room
            // volume's own name.
            Assert.Equal("Master Volume", new RoomVolumeNameValueConverter().Convert(new RoomVolumeName(true, "Main"), typeof(string), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void GroupingShowsTheRoomsNameInItsLabel()
        {
            // The finally removes this player again so the tests that share the app never see it.
            iApp.Script("network create landing-1 Landing Playlist");
            try
            {
                KazooView kazoo = Top<KazooView>();
                Ui(() => kazoo.ViewModel.CommandRooms.Execute(null));
                // ViewModelOf may yield another type or null while the screen changes; the as cast
                // and the null-safe check keep polling until Landing is listed.
                var rooms = WaitFor(() => ViewModelOf(Top<RoomsView>()) as RoomsViewModel, r => r?.Rooms.Any(i => i.Room.Name == "Landing") == true);
                Ui(() => rooms.Rooms.First(i => i.Room.Name == "Landing").CommandGroup.Execute(null));

                // The lambda yields null until GroupView is on top, so the label is read only from
                // the group screen.
                Assert.Equal("Room: Landing", WaitFor(() => Top<GroupView>() == null ? null : Text("lbl_roomname"), t => t == "Room: Landing"));
                // Two Backs leave the group screen and then the rooms screen.
                Back();
                Back();
            }
            finally
            {
                iApp.Script("network remove landing-1");
            }
        }

        [Fact]
        public void EditPlaylistsActionModeMenuHoldsTheSharedActionsAndDelete()
        {
            // MediaEndpointActionMode looks up the items of its own menu in whichever menu a subclass gives
            var context = Android.App.Application.Context;
            var menu = new Menu(context);
            // The action modes are built with nulls only to call GetMenu, whose menu resource is
            // inflated into a real Menu.
            new MenuInflater(context).Inflate(new EditPlaylistActionMode(null, null).GetMenu(), menu);
            var shared = new Menu(context);
            new MenuInflater(context).Inflate(new MediaEndpointActionMode(null, null, null).GetMenu(), shared);

            Assert.Equal(8, shared.Size());
            // Every shared item must be found by id in the edit menu with the same title; a
            // missing item gives null there and so fails the comparison.
            Assert.All(Enumerable.Range(0, shared.Size()).Select(shared.GetItem), i => Assert.Equal(i.TitleFormatted, menu.FindItem(i.ItemId)?.TitleFormatted));
            // Besides the shared items the edit menu carries its own delete action.
            Assert.NotNull(menu.FindItem(Resource.Id.actionmode_playlistdelete));
        }
    }
}
