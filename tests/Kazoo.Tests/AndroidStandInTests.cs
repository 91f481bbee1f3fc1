using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using CyreTro.Os.App;
using Kazoo.Core;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views;
using Xunit;

namespace Kazoo.Tests
{
    [Collection("Mvx")]
    public class AndroidStandInTests
    {
        public static class TestResource
        {
            public static class Layout
            {
                public const int test_layout = 0x7f0b0001;
                public const int test_binding = 0x7f0b0002;
                public const int test_list = 0x7f0b0004;
                public const int test_person = 0x7f0b0005;
                public const int test_item = 0x7f0b0003;
            }

            public static class Id
            {
                public const int title = 0x7f080001;
                public const int container = 0x7f080002;
                public const int play = 0x7f080003;
                public const int repeat = 0x7f080004;
                public const int flag = 0x7f080005;
                public const int number = 0x7f080006;
                public const int words = 0x7f080007;
                public const int choice = 0x7f080008;
                public const int list = 0x7f080009;
            }
        }

        public class PageViewModel : MvxViewModel
        {
        }

        /// <summary>A tab page: shows its tag.</summary>
        public class PageView : MvxFragment
        {
            public override View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState) =>
                new TextView(Activity) { Text = Tag };
        }

        /// <summary>Gives its pager its tabs' adapter before its content view, as 007's TabsView does.</summary>
        public class TabsActivity : FragmentActivity
        {
            protected override void OnCreate(Bundle aBundle)
            {
                base.OnCreate(aBundle);
                var views = new MvxViewsContainer(new[] { GetType().Assembly }, new[] { GetType().Assembly });
                var pages = new[] { "first", "second" }.Select(t => new MvxViewPagerFragmentInfo(t, t, views.GetViewType(typeof(PageViewModel)), new PageViewModel())).ToList();
                var pager = new ViewPager(this) { Id = 0x7f080011 };
                pager.Adapter = new MvxCachingFragmentStatePagerAdapter(this, SupportFragmentManager, pages);
                SetContentView(pager);
            }
        }

        /// <summary>Pages of a snapshot, as the core's pagers: Read hands an item over when the test lets it arrive.</summary>
        private class Pager : ISnapshotPager<PersonViewModel>
        {
            public readonly Dictionary<uint, Action<PersonViewModel>> Reads = new Dictionary<uint, Action<PersonViewModel>>();

            public uint Total => 2;
            public Action<Exception> ErrorCallback { set { } }
            public void Read(uint aIndex, Action<PersonViewModel> aCallback) => Reads[aIndex] = aCallback;

            public void Dispose()
            {
            }
        }

        public class RecordingActivity : FragmentActivity
        {
            public readonly List<string> Calls = new List<string>();

            protected override void OnCreate(Bundle aBundle) { base.OnCreate(aBundle); Calls.Add("Create"); }
            protected override void OnStart() { base.OnStart(); Calls.Add("Start"); }
            protected override void OnRestart() { base.OnRestart(); Calls.Add("Restart"); }
            protected override void OnResume() { base.OnResume(); Calls.Add("Resume"); }
            protected override void OnPause() { Calls.Add("Pause"); base.OnPause(); }
            protected override void OnStop() { Calls.Add("Stop"); base.OnStop(); }
            protected override void OnDestroy() { Calls.Add("Destroy"); base.OnDestroy(); }
        }

        public class TextFragment : Android.Support.V4.App.Fragment
        {
            public override View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState) =>
                new TextView(Activity) { Text = Tag };
        }

        public class PersonViewModel : MvxNotifyPropertyChanged
        {
            private string iName;

            public string Name
            {
                get => iName;
                set => SetProperty(ref iName, value);
            }
        }

        /// <summary>What test_binding.xml binds to; Ran records the commands' parameters.</summary>
        public class ChoicesViewModel : MvxNotifyPropertyChanged
        {
            private string iChoice = "b";

            public string Name => "n";
            public List<string> Choices { get; } = new List<string> { "a", "b", "c" };
            public List<object> Ran { get; } = new List<object>();
            public ICommand CommandSetRepeat => new MvxCommand<bool>(v => Ran.Add(v));
            public ICommand CommandOpen => new MvxCommand<string>(v => Ran.Add(v));

            public string Choice
            {
                get => iChoice;
                set => SetProperty(ref iChoice, value);
            }
        }

        public class ParameterTypeValueConverter : MvxValueConverter
        {
            public override object Convert(object aValue, Type aTargetType, object aParameter, System.Globalization.CultureInfo aCulture) =>
                aParameter.GetType().Name + ":" + aParameter;
        }

        private class ChoiceListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener
        {
            public readonly List<string> Calls = new List<string>();

            public void OnItemCheckedStateChanged(ActionMode aMode, int aPosition, long aId, bool aChecked) => Calls.Add((aChecked ? "checked " : "unchecked ") + aPosition);
            public bool OnCreateActionMode(ActionMode aMode, IMenu aMenu) => true;
            public bool OnPrepareActionMode(ActionMode aMode, IMenu aMenu) => false;
            public bool OnActionItemClicked(ActionMode aMode, IMenuItem aItem) => false;
            public void OnDestroyActionMode(ActionMode aMode) => Calls.Add("destroyed");
        }

        private class TitledPages : PagerAdapter
        {
            private readonly string[] iTitles;

            public TitledPages(params string[] aTitles) { iTitles = aTitles; }

            public override int Count => iTitles.Length;
            public override Java.Lang.ICharSequence GetPageTitleFormatted(int aPosition) => new Java.Lang.String(iTitles[aPosition]);
            public override Java.Lang.Object InstantiateItem(ViewGroup aContainer, int aPosition) => null;
        }

        private class Owner : IMvxBindingContextOwner
        {
            public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();
        }

        private static View Inflate(ChoicesViewModel aViewModel)
        {
            ResourceIdManager.Register(typeof(TestResource), Path.Combine(AppContext.BaseDirectory, "Android"));
            new MvxAndroidBindingBuilder().DoRegistration();
            return new MvxAndroidBindingContext(new Context(), null, aViewModel).BindingInflate(TestResource.Layout.test_binding, null);
        }

        private static RecordingActivity Start() =>
            (RecordingActivity)Activity.Start(new Context(), new Intent(null, typeof(RecordingActivity)));

        [Fact]
        public void StartingAnActivityRunsItsLifecycleAndBackResumesTheOneBelow()
        {
            var first = Start();
            var second = Start();
            second.PressBack();

            Assert.Equal(new[] { "Create", "Start", "Resume", "Pause", "Stop", "Restart", "Start", "Resume" }, first.Calls);
            Assert.Equal(new[] { "Create", "Start", "Resume", "Pause", "Stop", "Destroy" }, second.Calls);
            Assert.True(first.IsResumed);
            first.Finish();
        }

        [Fact]
        public void ALayoutInflatesToViewsFoundById()
        {
            ResourceIdManager.Register(typeof(TestResource), Path.Combine(AppContext.BaseDirectory, "Android"));
            var activity = Start();

            Looper.OnUiThread(() => { activity.SetContentView(TestResource.Layout.test_layout); return true; });

            Assert.Equal("Rooms", activity.FindViewById<TextView>(TestResource.Id.title).Text);
            Assert.Equal(ViewStates.Gone, activity.FindViewById<Button>(TestResource.Id.play).Visibility);
            Assert.IsType<FrameLayout>(activity.FindViewById(TestResource.Id.container));
            activity.Finish();
        }

        [Fact]
        public void ALayoutsHeaderAttributeInflatesTheHeaderLayout()
        {
            ResourceIdManager.Register(typeof(KazooAndroid.Resource), Path.Combine(AppContext.BaseDirectory, "KazooAndroid"));

            var view = Looper.OnUiThread(() => new MvxAndroidBindingContext(new Context(), null).BindingInflate(KazooAndroid.Resource.Layout.MyMusicTrackView, null));

            var list = view.FindViewById<MvxListViewWithHeader>(KazooAndroid.Resource.Id.list);
            Assert.IsType<Button>(list.HeaderView?.FindViewById(KazooAndroid.Resource.Id.button));
        }

        [Fact]
        public void AListOverAVirtualListShowsItsItemsAsTheyArrive()
        {
            ResourceIdManager.Register(typeof(TestResource), Path.Combine(AppContext.BaseDirectory, "Android"));
            new MvxAndroidBindingBuilder().DoRegistration();
            var pager = new Pager();
            using (var snapshot = new VirtualSnapshot<PersonViewModel>(new KazooAndroid.WatchableThreadAndroid(), pager, new meldaTo.Log(), e => { }))
            {
                var list = Looper.OnUiThread(() => (MvxListView)new MvxAndroidBindingContext(new Context(), null).BindingInflate(TestResource.Layout.test_list, null));
                string[] Shown() => Looper.OnUiThread(() => Enumerable.Range(0, list.Count).Select(i => ((TextView)((ViewGroup)list.Adapter.GetView(i, null, list)).GetChildAt(0)).Text).ToArray());
                Looper.OnUiThread(() => list.ItemsSource = snapshot);

                Assert.Equal(new[] { "", "" }, Shown());
                Looper.OnUiThread(() => { pager.Reads[1](new PersonViewModel { Name = "Bob" }); return true; });

                Assert.Equal(new[] { "", "Bob" }, LaunchedApp.WaitFor(Shown, s => s[1] != ""));
            }
        }

        [Fact]
        public void ATabbedPagerShowsItsFirstPageOnceInItsWindowUnderTheTabsTagWithTheTabsViewModel()
        {
            var activity = (TabsActivity)Activity.Start(new Context(), new Intent(null, typeof(TabsActivity)));

            var page = Looper.OnUiThread(() => activity.SupportFragmentManager.FindFragmentByTag("first"));
            Assert.IsType<PageView>(page);
            Assert.True(page.IsResumed);
            Assert.IsType<PageViewModel>(((PageView)page).ViewModel);
            Assert.Equal("first", ((TextView)((ViewGroup)activity.FindViewById(0x7f080011)).GetChildAt(0)).Text);
            activity.Finish();
        }

        [Fact]
        public void AnExceptionOnTheUiThreadGoesToTheAppsUnhandledExceptionHandlers()
        {
            var thrown = new InvalidOperationException("thrown on the UI thread");
            object reported = null;
            UnhandledExceptionEventHandler handler = (s, e) => reported = e.ExceptionObject == thrown ? thrown : reported;
            AppDomain.CurrentDomain.UnhandledException += handler;
            try
            {
                new Handler(Looper.MainLooper).Post(() => throw thrown);
                Looper.OnUiThread(() => true);

                Assert.Same(thrown, reported);
            }
            finally
            {
                AppDomain.CurrentDomain.UnhandledException -= handler;
            }
        }

        [Fact]
        public void AFluentBindingUpdatesTheViewAndTheViewModel()
        {
            new MvxAndroidBindingBuilder().DoRegistration();
            var owner = new Owner();
            var text = new TextView(new Context());
            var person = new PersonViewModel { Name = "Ann" };
            owner.BindingContext.DataContext = person;

            owner.CreateBinding(text).For("Text").To<PersonViewModel>(p => p.Name).Apply();
            Assert.Equal("Ann", text.Text);
            person.Name = "Bob";
            Assert.Equal("Bob", text.Text);
            text.Text = "Cy";
            Assert.Equal("Cy", person.Name);
        }

        [Fact]
        public void AFragmentTransactionReplacesTheFragmentInAContainer()
        {
            var activity = Start();
            var container = new FrameLayout(activity) { Id = 0x7f080010 };
            Looper.OnUiThread(() => { activity.SetContentView(container); return true; });
            var manager = activity.SupportFragmentManager;
            var first = new TextFragment();
            var second = new TextFragment();

            manager.BeginTransaction().Add(container.Id, first, "first").Commit();
            manager.ExecutePendingTransactions();
            manager.BeginTransaction().Replace(container.Id, second, "second").AddToBackStack(null).Commit();
            manager.ExecutePendingTransactions();

            Assert.Same(second, manager.FindFragmentById(container.Id));
            Assert.False(first.IsAdded);
            Assert.True(second.IsResumed);
            Assert.Equal("second", ((TextView)container.GetChildAt(0)).Text);
            Assert.Equal(1, container.ChildCount);

            Assert.True(manager.PopBackStackImmediate());
            Assert.Same(first, manager.FindFragmentById(container.Id));
            Assert.Equal("first", ((TextView)container.GetChildAt(0)).Text);
            activity.Finish();
        }

        [Fact]
        public void AClickBindingRunsItsCommandWithItsCommandParameter()
        {
            var viewModel = new ChoicesViewModel();
            Inflate(viewModel).FindViewById(TestResource.Id.repeat).PerformClick();

            Assert.Equal(new object[] { true }, viewModel.Ran);
        }

        [Fact]
        public void ConverterParametersReachTheConverterAsTheTypesTheirLiteralsName()
        {
            var view = Inflate(new ChoicesViewModel());

            Assert.Equal("Boolean:False", view.FindViewById<TextView>(TestResource.Id.flag).Text);
            Assert.Equal("Int64:7", view.FindViewById<TextView>(TestResource.Id.number).Text);
            Assert.Equal("String:a, b", view.FindViewById<TextView>(TestResource.Id.words).Text);
        }

        [Fact]
        public void ASpinnersSelectedItemBindsBothWays()
        {
            var viewModel = new ChoicesViewModel();
            var spinner = Inflate(viewModel).FindViewById<MvxSpinner>(TestResource.Id.choice);
            Assert.Equal(1, spinner.SelectedItemPosition);

            spinner.SetSelection(2);
            Assert.Equal("c", viewModel.Choice);
            viewModel.Choice = "a";
            Assert.Equal(0, spinner.SelectedItemPosition);
            Assert.Equal(new[] { "a" }, LaunchedApp.Texts(spinner.Adapter.GetDropDownView(0, null, spinner)));
        }

        [Fact]
        public void AMultipleChoiceModalListChecksTheItemsTappedInItsActionMode()
        {
            var viewModel = new ChoicesViewModel();
            var list = Inflate(viewModel).FindViewById<MvxListView>(TestResource.Id.list);
            var listener = new ChoiceListener();
            list.SetMultiChoiceModeListener(listener);

            list.PerformItemLongClick(null, 0, 0);
            list.PerformItemClick(null, 2, 2);
            Assert.Equal(new[] { 0, 2 }, Enumerable.Range(0, list.CheckedItemPositions.Size()).Select(list.CheckedItemPositions.KeyAt));
            Assert.Empty(viewModel.Ran);

            list.ChoiceMode = list.ChoiceMode;
            list.PerformItemClick(null, 1, 1);
            Assert.Equal(0, list.CheckedItemPositions.Size());
            Assert.Equal(new object[] { "b" }, viewModel.Ran);
            Assert.Equal(new[] { "checked 0", "checked 2", "destroyed" }, listener.Calls);
        }

        [Fact]
        public void TappingATabShowsItsPageAndTurningThePageSelectsItsTab()
        {
            var pager = new ViewPager(new Context()) { Adapter = new TitledPages("A", "B", "C") };
            var tabs = new TabLayout(new Context());
            tabs.SetupWithViewPager(pager);
            Assert.Equal(new[] { "A", "B", "C" }, LaunchedApp.Texts(tabs));

            tabs.GetChildAt(1).PerformClick();
            Assert.Equal(1, pager.CurrentItem);
            Assert.True(tabs.GetTabAt(1).IsSelected);
            pager.CurrentItem = 2;
            Assert.Equal(2, tabs.SelectedTabPosition);
        }
    }
}
