using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Kazoo.Core.Mocking;
using meldaTo;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using WebServices;
using Xunit;

namespace Kazoo.Tests
{
    /// <summary>
    /// Screen tests share one launched app (the splash screen sets the app up once a process). The
    /// collection runs alone, after the parallel ones, since the app's mocking server takes port 12055
    /// and Mvx is process-wide.
    /// </summary>
    [CollectionDefinition("Screens", DisableParallelization = true)]
    public class ScreensCollection : ICollectionFixture<LaunchedApp>
    {
    }

    /// <summary>
    /// The app as its users run it here: the stand-in web services in-process on a free port, and the
    /// host example's own Main on a thread (KazooAndroid, then MainActivity with Mocking = true), with
    /// its data under a temporary HOME. Gives a test the screen: views by id name, taps, typing, texts.
    /// </summary>
    public sealed class LaunchedApp : IDisposable
    {
        private readonly string iHome = Environment.GetEnvironmentVariable("HOME");
        private readonly TempFolder iFolder = new TempFolder();

        public LaunchedApp()
        {
            // the app keeps its data under the personal folder, $HOME/Documents here
            Environment.SetEnvironmentVariable("HOME", iFolder.Path);
            Services = WebServicesHost.Start();
            string services = Services.BaseUri.ToString();
            new Thread(() => KazooAndroid.Host.Program.Main(new[] { services })) { IsBackground = true }.Start();
            WaitFor(() => Top<KazooAndroid.KazooView>()?.ViewModel, v => v != null, 30000);
        }

        public WebServicesHost Services { get; }
        public string Folder => iFolder.Path;

        /// <summary>Posts a mocking script to the app's mocking server, as curl would, and asserts it succeeded.</summary>
        public void Script(string aScript)
        {
            using (var client = new MockingClient("127.0.0.1", MockingServer.kDefaultPort, new Log()))
            {
                MockingResult result = client.Execute(aScript, 20000);
                Assert.True(result.Success, result.Message);
            }
        }

        public static Activity Top() => Activity.Running.LastOrDefault(a => !a.IsFinishing);
        public static T Top<T>() where T : Activity => Top() as T;

        public static T Ui<T>(Func<T> aFunc) => Looper.OnUiThread(aFunc);
        public static void Ui(Action aAction) => Looper.OnUiThread(() => { aAction(); return true; });

        public static int Id(string aName) => (int)typeof(KazooAndroid.Resource.Id).GetField(aName).GetValue(null);

        /// <summary>A view by its id name: in a showing dialog first, then in the top activity (or in aRoot).</summary>
        public static View V(string aName, View aRoot = null)
        {
            int id = Id(aName);
            return Ui(() =>
            {
                if (aRoot != null)
                {
                    return aRoot.FindViewById(id);
                }
                lock (Dialog.Shown)
                {
                    View view = Dialog.Shown.Where(d => d.IsShowing).Reverse().Select(d => d.FindViewById(id)).FirstOrDefault(v => v != null);
                    if (view != null)
                    {
                        return view;
                    }
                }
                return Top()?.FindViewById(id);
            });
        }

        /// <summary>Waits for the view to show, then taps it.</summary>
        public static void Click(string aName)
        {
            View view = WaitFor(() => V(aName), v => v != null);
            Assert.True(view != null, "no view " + aName);
            Click(view);
        }

        public static void Click(View aView)
        {
            Ui(() => aView.PerformClick());
            Settle();
        }

        public static void ItemClick(string aList, int aIndex)
        {
            var list = (AdapterView)WaitFor(() => V(aList), v => v != null);
            Ui(() => list.PerformItemClick(null, aIndex, aIndex));
            Settle();
        }

        public static void ItemLongClick(string aList, int aIndex)
        {
            var list = (AdapterView)WaitFor(() => V(aList), v => v != null);
            Ui(() => list.PerformItemLongClick(null, aIndex, aIndex));
            Settle();
        }

        /// <summary>
        /// A finger held on a list's row until it long-presses, moved down or up onto another row (past its
        /// middle) and lifted, each touch sent through the list's DispatchTouchEvent.
        /// </summary>
        public static void Drag(string aList, int aFrom, int aTo)
        {
            var list = (ViewGroup)WaitFor(() => V(aList), v => v != null);
            View from = WaitFor(() => Ui(() => list.GetChildAt(aFrom)), r => r != null);
            View to = Ui(() => list.GetChildAt(aTo));
            int start = Ui(() => (from.Top + from.Bottom) / 2);
            int end = Ui(() => aTo > aFrom ? to.Bottom - 1 : to.Top + 1);
            Ui(() => list.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, start, 0)));
            Settle(1000);
            for (int y = start; y != end;)
            {
                y += Math.Sign(end - y) * Math.Min(8, Math.Abs(end - y));
                Ui(() => list.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, 0, y, 0)));
            }
            Ui(() => list.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, end, 0)));
            Settle();
        }

        public static void Type(string aName, string aText)
        {
            var view = (TextView)WaitFor(() => V(aName), v => v != null);
            Ui(() => { view.Text = aText; });
            Settle();
        }

        public static void Back()
        {
            Top().PressBack();
            Settle();
        }

        public static string Text(string aName)
        {
            View view = V(aName);
            return view == null ? null : Ui(() => (view as TextView)?.Text);
        }

        /// <summary>The visible texts of each item of a list or grid, as its adapter shows them, joined by " / ".</summary>
        public static string[] Items(string aList)
        {
            var list = V(aList) as AdapterView;
            if (list == null || list.Adapter == null)
            {
                return new string[0];
            }
            return Ui(() => Enumerable.Range(0, list.Count).Select(i => string.Join(" / ", Texts(list.Adapter.GetView(i, null, list)))).ToArray());
        }

        /// <summary>The first text of each item of a list: the rooms' names, the tiles' titles.</summary>
        public static string[] Names(string aList) => Items(aList).Select(i => i.Split(" / ")[0]).ToArray();

        /// <summary>Chooses the room from the toolbar's rooms list, as a user does.</summary>
        public static void ChooseRoom(string aRoom)
        {
            WaitFor(() => Top<KazooAndroid.KazooView>(), k => k != null);
            Click("toolbar_room");
            ItemClick("roomlist", WaitForRoom(aRoom));
            Assert.Equal(aRoom, WaitFor(() => Text("toolbar_room"), t => t == aRoom));
        }

        /// <summary>The index of a room in the rooms list, once it is listed.</summary>
        public static int WaitForRoom(string aRoom)
        {
            // a room with listeners is listed as "Kitchen  +1"
            int index = Array.FindIndex(WaitFor(() => Names("roomlist"), r => r.Any(n => n.Split("  +")[0] == aRoom)), n => n.Split("  +")[0] == aRoom);
            Assert.True(index >= 0, aRoom + " is not listed");
            return index;
        }

        /// <summary>Back to the home screen, whatever a test left open.</summary>
        public static void Home()
        {
            for (int i = 0; i < 5 && !(Top() is KazooAndroid.KazooView); i++)
            {
                Back();
            }
        }

        /// <summary>The view a list's adapter shows for an item.</summary>
        public static View ItemView(string aList, int aIndex)
        {
            var list = (AdapterView)V(aList);
            return Ui(() => list.Adapter.GetView(aIndex, null, list));
        }

        /// <summary>Waits for an item of the top screen's options menu to show, then taps it.</summary>
        public static void Menu(string aItem)
        {
            Activity top = Top();
            int id = Id(aItem);
            WaitFor(() => Ui(() => top.OptionsMenu?.FindItem(id)?.IsVisible == true), v => v);
            Ui(() => top.ClickOptionsItem(id));
            Settle();
        }

        /// <summary>Taps the navigation button (the drawer's, or Up) of the top screen's toolbar.</summary>
        public static void Navigation()
        {
            var toolbar = (Android.Support.V7.Widget.Toolbar)WaitFor(() => V("toolbar"), v => v != null);
            Ui(() => toolbar.PerformNavigationClick());
            Settle();
        }

        /// <summary>Waits for an action mode (contextual bar) to show, then taps an item of the one on top.</summary>
        public static void ActionItem(string aItem)
        {
            ActionMode mode = WaitFor(() => { lock (ActionMode.Shown) { return ActionMode.Shown.LastOrDefault(); } }, m => m != null);
            Assert.True(mode != null, "no action mode for " + aItem);
            Ui(() => mode.Click(Id(aItem)));
            Settle();
        }

        /// <summary>The texts a view and its children show, in order.</summary>
        public static IEnumerable<string> Texts(View aView)
        {
            if (aView == null || aView.Visibility != ViewStates.Visible)
            {
                yield break;
            }
            if (aView is TextView text && !string.IsNullOrEmpty(text.Text))
            {
                yield return text.Text;
            }
            if (aView is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                {
                    foreach (string s in Texts(group.GetChildAt(i)))
                    {
                        yield return s;
                    }
                }
            }
        }

        /// <summary>The view model a view, fragment or activity is bound to.</summary>
        public static object ViewModelOf(object aView) =>
            aView?.GetType().GetProperties().Where(p => p.Name == "ViewModel").OrderBy(p => p.DeclaringType == aView.GetType() ? 0 : 1).FirstOrDefault()?.GetValue(aView);

        /// <summary>Lets the UI thread and the app's watchable thread catch up after a tap.</summary>
        public static void Settle(int aMilliseconds = 500) => Thread.Sleep(aMilliseconds);

        /// <summary>Reads until aDone holds (or aMilliseconds pass), and gives the last value read.</summary>
        public static T WaitFor<T>(Func<T> aRead, Func<T, bool> aDone, int aMilliseconds = 10000)
        {
            T value = aRead();
            for (int i = 0; i < aMilliseconds / 50 && !aDone(value); i++)
            {
                Thread.Sleep(50);
                value = aRead();
            }
            return value;
        }

        public void Dispose()
        {
            Ui(() =>
            {
                foreach (Activity activity in Activity.Running.Reverse())
                {
                    activity.Finish();
                }
                if (Mvx.TryResolve(out IMvxApplication app))
                {
                    ((Kazoo.Core.Application)app).Dispose();
                }
            });
            Services.Dispose();
            Environment.SetEnvironmentVariable("HOME", iHome);
            iFolder.Dispose();
        }
    }
}
