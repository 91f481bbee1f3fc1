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
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;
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
