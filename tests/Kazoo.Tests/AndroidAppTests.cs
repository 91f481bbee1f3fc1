using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using Application = Android.App.Application;
using Kazoo.Core.Mocking;
using KazooAndroid;
using meldaTo;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// The Android app (007) as the host starts it over the Android stand-in: KazooAndroid, then
    /// MainActivity with the extra Mocking = true. Its mocking server takes port 12055 and Mvx is
    /// process-wide, so it runs in the "Mvx" collection; the splash screen sets the app up once a
    /// process, so one test follows the whole path.
    /// </summary>
    [Collection("Mvx")]
    public class AndroidAppTests
    {
        [Fact]
        public void MockingLaunchShowsKazooThenTheScriptsRoomsAndTheChosenRoomOnTheToolbar()
        {
            string home = Environment.GetEnvironmentVariable("HOME");
            using (var folder = new TempFolder())
            {
                // the app keeps its data under the personal folder, $HOME/Documents here
                Environment.SetEnvironmentVariable("HOME", folder.Path);
                try
                {
                    ResourceIdManager.Register(typeof(Resource), Path.Combine(AppContext.BaseDirectory, "KazooAndroid"));
                    Application.Launch(typeof(global::KazooAndroid.KazooAndroid));
                    var intent = new Intent(Application.Context, typeof(MainActivity));
                    intent.PutExtra("Mocking", "true");
                    Application.Context.StartActivity(intent);

                    KazooView kazoo = WaitFor(() => Top<KazooView>(), v => v?.ViewModel != null);
                    Assert.IsType<KazooViewModel>(kazoo.ViewModel);

                    using (var client = new MockingClient("127.0.0.1", MockingServer.kDefaultPort, new Log()))
                    {
                        MockingResult result = client.Execute(BootedCore.kScript, 10000);
                        Assert.True(result.Success, result.Message);
                    }

                    Looper.OnUiThread(() => { kazoo.ViewModel.CommandRooms.Execute(null); return true; });
                    RoomsView rooms = WaitFor(() => Top<RoomsView>(), v => v != null && ItemTexts(v).Length == 2);
                    Assert.Equal(new[] { "Kitchen", "Lounge" }, ItemTexts(rooms));

                    Looper.OnUiThread(() => rooms.FindViewById<MvxListView>(Resource.Id.roomlist).PerformItemClick(null, 0, 0));
                    Assert.Equal("Kitchen", WaitFor(() => ToolbarText(kazoo), t => t == "Kitchen"));
                }
                finally
                {
                    Looper.OnUiThread(() =>
                    {
                        foreach (Activity activity in Activity.Running.Reverse())
                        {
                            activity.Finish();
                        }
                        if (Mvx.TryResolve(out IMvxApplication app))
                        {
                            ((Kazoo.Core.Application)app).Dispose();
                        }
                        return true;
                    });
                    Environment.SetEnvironmentVariable("HOME", home);
                }
            }
        }

        static T Top<T>() where T : Activity => Activity.Running.LastOrDefault(a => !a.IsFinishing) as T;

        /// <summary>The text of each row the rooms list shows.</summary>
        static string[] ItemTexts(RoomsView aView)
        {
            return Looper.OnUiThread(() =>
            {
                var list = aView.FindViewById<MvxListView>(Resource.Id.roomlist);
                return Enumerable.Range(0, list.Count).Select(i => FirstText(list.Adapter.GetView(i, null, list))).ToArray();
            });
        }

        static string ToolbarText(KazooView aView) =>
            Looper.OnUiThread(() => FirstText(aView.FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar)));

        static string FirstText(View aView)
        {
            if (aView is TextView text)
            {
                return text.Text;
            }
            var group = aView as ViewGroup;
            return Enumerable.Range(0, group?.ChildCount ?? 0).Select(i => FirstText(group.GetChildAt(i))).FirstOrDefault(t => t != null);
        }

        /// <summary>Reads until aDone holds (or about 10 s pass), and gives the last value read.</summary>
        static T WaitFor<T>(Func<T> aRead, Func<T, bool> aDone)
        {
            T value = aRead();
            for (int i = 0; i < 200 && !aDone(value); i++)
            {
                System.Threading.Thread.Sleep(50);
                value = aRead();
            }
            return value;
        }
    }
}
