/*
 * Hosts the main screen: a drawer layout with a toolbar, a list or grid of drawer entries, and
 * content shown by the presenter. OnCreate builds the views, wires the drawer toggle, subscribes
 * to messenger events that open or close the drawer and show toasts, tracks view model properties
 * that decide which menu items appear, and handles any view intent that launched it. The toggle
 * invalidates the options menu whenever the drawer opens or closes, which reruns
 * OnPrepareOptionsMenu. Back presses unwind the drawer, the split view and then the main frame
 * before the default behaviour runs.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Net;
using Android.Runtime;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using KazooAndroid.Controls;
using Android.Support.V4.Widget;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using MvvmCross.Plugins.Messenger;
using Kazoo.Core;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace KazooAndroid
{
    /// <summary>
    /// Published by the drawer toggle when the drawer finishes opening, with the toggle as sender.
    /// </summary>
    public class MessageDrawerOpened : MvxMessage
    {
        public MessageDrawerOpened(object aSender) : base(aSender) { }
    }
    /// <summary>
    /// Counterpart published when the drawer finishes closing.
    /// </summary>
    public class MessageDrawerClosed : MvxMessage
    {
        public MessageDrawerClosed(object aSender) : base(aSender) { }
    }


    [Activity(
        Name = "uk.co.peldevio.kazoo.KazooView",
        Label = "@string/ApplicationName",
        Icon = "@drawable/Icon",
        UiOptions = UiOptions.SplitActionBarWhenNarrow,
        LaunchMode = LaunchMode.SingleTask
        , WindowSoftInputMode = SoftInput.AdjustPan
    )]
    [IntentFilter(actions: new[] { Intent.ActionView }, Categories = new[] {
        Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "kazoo", DataHost = "launch")]
    public class KazooView : SuspendableFragmentActivity
    {
        // Static, so it is shared by every instance in the process; it is true only until the
        // first OnCreate, which then ignores the saved state bundle.
        private static volatile Boolean iFirstLaunch = true;
        private DrawerLayout iDrawerLayout;
        // Holds either an MvxGridView or an MvxListView, depending on the layout chosen in
        // OnCreate.
        private View iDrawerList;
        private DrawerToggle iDrawerToggle;
        private RelativeLayout iDrawerContainer;
        private MvxSubscriptionToken iMessageShowDrawerToken;
        private MvxSubscriptionToken iMessageTileSetToken;
        private MvxSubscriptionToken iMessageNotificationToken;
        private MvxSubscriptionToken iCloudMessageNotificationToken;

        // Menu visibility flags mirrored from the view model and read by OnPrepareOptionsMenu.
        private Boolean iShowLogout = false;
        private Boolean iShowRoot = false;
        private Boolean iShowSearch = false;

        public KazooViewModel ViewModel
        {
            get { return base.ViewModel as KazooViewModel; }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.main, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        // Runs again after each InvalidateOptionsMenu call. While the drawer is open every item is
        // hidden; otherwise search and logout still depend on their flags.
        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            var open = iDrawerLayout.IsDrawerOpen(iDrawerContainer);
            menu.FindItem(Resource.Id.menu_playlist).SetVisible(!open);
            menu.FindItem(Resource.Id.menu_search).SetVisible(!open && iShowSearch);
            menu.FindItem(Resource.Id.menu_root).SetVisible(!open);
            menu.FindItem(Resource.Id.menu_logout).SetVisible(!open && iShowLogout);
            return base.OnPrepareOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Activate the navigation drawer toggle
            if (iDrawerToggle.OnOptionsItemSelected(item))
            {
                // A tap on the home button is consumed by the toggle, which opens or closes the
                // drawer, so it never reaches the switch below.
                return true;
            }

            var vm = ViewModel;
            switch (item.ItemId)
            {
                case Resource.Id.menu_playlist:
                    vm.CommandPlaylist.Execute(null);
                    return true;
                case Resource.Id.menu_search:
                    vm.CommandSearch.Execute(null);
                    return true;
                case Resource.Id.menu_root:
                    vm.CommandRoot.Execute(null);
                    return true;
                case Resource.Id.menu_logout:
                    vm.CommandLogout.Execute(null);
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        // Runs the root command only when the view model reports that root is available.
        private void DoNavigateRoot(KazooViewModel aVm)
        {
            if (aVm.RootAvailable)
            {
                aVm.CommandRoot.Execute(null);
            }
        }

        // Does nothing when the drawer is already closed; the tile-set subscription also calls it.
        public void CloseDrawer()
        {
            if (iDrawerLayout.IsDrawerOpen(iDrawerContainer))
            {
                iDrawerLayout.CloseDrawers();
            }
        }

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            // On the first creation in this process the passed bundle is replaced by an empty one,
            // so saved fragment state is not restored; later recreations restore normally.
            if (iFirstLaunch)
            {
                base.OnCreate(Bundle.Empty);
                iFirstLaunch = false;
            }
            else
            {
                base.OnCreate(bundle);
            }

            // Split view is offered only on large and extra-large screens.
            Mvx.Resolve<IModel>().NavigationController.IsSplitViewAvailable = SupportsSplitScreen(this);

            // HasFlag on the masked value checks the extra-large size bits, so the grid layout is
            // picked only for extra-large screens and only when the feature toggle is set.
            bool tilesEnabled = this.Resources.Configuration.ScreenLayout.HasFlag(Android.Content.Res.ScreenLayout.SizeMask & ScreenLayout.SizeXlarge) && FeatureToggle.kDrawerWithTilesToggle;
            this.SetContentView(tilesEnabled == true ? Resource.Layout.activity_kazoo_drawer_grid : Resource.Layout.activity_kazoo_drawer);

            iDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.view_drawer);

            iDrawerToggle = new DrawerToggle(this, iDrawerLayout, Resource.String.ApplicationName, Resource.String.ApplicationName);
            iDrawerLayout.AddDrawerListener(iDrawerToggle);

            iDrawerContainer = this.FindViewById<RelativeLayout>(Resource.Id.view_drawer_container);

            // Both layouts use the same view id, so the adapter type has to match the control type
            // found there.
            if (tilesEnabled)
            {
                iDrawerList = base.FindViewById<MvxGridView>(Resource.Id.view_drawer_list);
                (iDrawerList as MvxGridView).Adapter = new Controls.DrawerGridAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            }
            else
            {
                iDrawerList = base.FindViewById<MvxListView>(Resource.Id.view_drawer_list);
                (iDrawerList as MvxListView).Adapter = new Controls.DrawerAdapter(this, (IMvxAndroidBindingContext)BindingContext);
            }

            var toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

            // The toolbar must be installed as the action bar before SupportActionBar is used on
            // the next lines.
            SetSupportActionBar(toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.SetHomeButtonEnabled(true);

            var messenger = Mvx.Resolve<IMvxMessenger>();

            // These handlers run on the main thread because they touch views. The tokens are kept
            // in fields so the subscriptions stay active until OnDestroy disposes them.
            iMessageTileSetToken = messenger.SubscribeOnMainThread<MessageTileSet>(m =>
            {
                CloseDrawer();
            });

            iMessageShowDrawerToken = messenger.SubscribeOnMainThread<MessageShowDrawer>(m =>
            {
                if (!iDrawerLayout.IsDrawerOpen(iDrawerContainer))
                {
                    iDrawerLayout.OpenDrawer(iDrawerContainer);
                }
            });

            var kvm = ViewModel;
            // The menu flags follow later property changes, and InvalidateOptionsMenu makes
            // Android call OnPrepareOptionsMenu again.
            kvm.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(KazooViewModel.SearchAvailable))
                {
                    iShowSearch = kvm.SearchAvailable;
                    InvalidateOptionsMenu();
                }
                else if (e.PropertyName == nameof(KazooViewModel.HasLogout))
                {
                    iShowLogout = kvm.HasLogout;
                    InvalidateOptionsMenu();
                }
            };
            // Sets the initial values, since the handler fires only on changes.
            iShowSearch = kvm.SearchAvailable;
            iShowLogout = kvm.HasLogout;

            // Both notification kinds are formatted through Messages.Get with their parameters and
            // shown as a short toast on the application context.
            iMessageNotificationToken = messenger.SubscribeOnMainThread<MessageNotification>(notification =>
            {
                Toast.MakeText(Android.App.Application.Context, Messages.Get(notification.Message, notification.Params), ToastLength.Short).Show();
            });

            iCloudMessageNotificationToken = messenger.SubscribeOnMainThread<CloudMessageNotification>(notification =>
            {
                Toast.MakeText(Android.App.Application.Context, Messages.Get(notification.Message, notification.Params), ToastLength.Short).Show();
            });

            Title = string.Empty;

            TryLaunchUri(Intent);

            // Footer view models are shown on every creation, after the drawer and toolbar exist.
            var navigationController = Mvx.Resolve<IModel>().NavigationController;
            navigationController.ShowViewModel<NowPlayingFooterViewModel>();
            navigationController.ShowViewModel<TransportControlsFooterViewModel>();
            navigationController.ShowViewModel<VolumeControlFooterViewModel>();
        }

        // Extends the support drawer toggle to refresh the menu and broadcast the drawer state
        // whenever the drawer fully opens or closes.
        internal class DrawerToggle : ActionBarDrawerToggle
        {
            readonly Activity iActivity;

            public DrawerToggle(Activity aActivity, DrawerLayout aLayout, int aOpenRes, int aCloseRes)
                : base(aActivity, aLayout, aOpenRes, aCloseRes)
            {
                iActivity = aActivity;
            }

            public override void OnDrawerOpened(View drawerView)
            {
                iActivity.InvalidateOptionsMenu();
                Mvx.Resolve<IMvxMessenger>().Publish<MessageDrawerOpened>(new MessageDrawerOpened(this));
            }

            public override void OnDrawerClosed(View drawerView)
            {
                iActivity.InvalidateOptionsMenu();
                Mvx.Resolve<IMvxMessenger>().Publish<MessageDrawerClosed>(new MessageDrawerClosed(this));
            }
        }

        // Masks the size bits out of the screen layout. Large and extra-large return true; small,
        // normal and undefined sizes all return false.
        private static bool SupportsSplitScreen(Context context)
        {
            var format = context.Resources.Configuration.ScreenLayout;
            format &= ScreenLayout.SizeMask;
            switch (format)
            {
                case ScreenLayout.SizeLarge:
                case ScreenLayout.SizeXlarge:
                    {
                        return true;
                    }
                case ScreenLayout.SizeNormal:
                case ScreenLayout.SizeSmall:
                default:
                    {
                        return false;
                    }
            }
        }

        // Back unwinds one level at a time. An open drawer closes first, then the split view pane
        // navigates back, then the main frame; only when none of these apply does the default
        // behaviour finish the activity.
        public override void OnBackPressed()
        {
            if (this.iDrawerLayout != null && this.iDrawerLayout.IsDrawerOpen(this.iDrawerContainer))
            {
                this.iDrawerLayout.CloseDrawers();
                return;
            }
            if (this.Presenter.CanSplitViewNavigateBack)
            {
                this.Presenter.SplitViewNavigateBack();
                return;
            }
            if (this.Presenter.CanMainFrameNavigateBack)
            {
                this.Presenter.MainFrameNavigateBack();
                return;
            }
            base.OnBackPressed();
        }

        // In single-task mode, later launch links are delivered here instead of creating a new
        // activity.
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            TryLaunchUri(intent);
        }

        // Only ACTION_VIEW intents are handled, so the launcher intent is ignored. The data string
        // becomes a System.Uri for the view model's launch command.
        void TryLaunchUri(Intent aIntent)
        {
            if (aIntent.Action == Intent.ActionView)
            {
                ViewModel.CommandLaunchUri.Execute(new System.Uri(aIntent.DataString));
            }
        }
        // Disposing the tokens ends the messenger subscriptions made in OnCreate.
        protected override void OnDestroy()
        {
            base.OnDestroy();
            iMessageTileSetToken.Dispose();
            iMessageShowDrawerToken.Dispose();
            iMessageNotificationToken.Dispose();
            iCloudMessageNotificationToken.Dispose();
        }

        protected override void OnPostCreate(Bundle savedInstanceState)
        {
            base.OnPostCreate(savedInstanceState);
            // Syncs the drawer indicator with the drawer state after the activity has been
            // restored.
            iDrawerToggle.SyncState();
        }

        public override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            // Lets the toggle rebuild its indicator after rotation or other configuration changes.
            iDrawerToggle.OnConfigurationChanged(newConfig);
        }
    }
}
