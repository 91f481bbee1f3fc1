using System;
using System.Collections.Generic;
using System.IO;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid;
using MvvmCross.Core.ViewModels;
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
            }

            public static class Id
            {
                public const int title = 0x7f080001;
                public const int container = 0x7f080002;
                public const int play = 0x7f080003;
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

        private class Owner : IMvxBindingContextOwner
        {
            public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();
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
    }
}
