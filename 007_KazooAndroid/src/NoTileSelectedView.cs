/*
 * Shows either a loading spinner or a help panel while no tile is selected, and hides both while
 * the activity's navigation drawer is open. The view model's ShowProgress chooses between spinner
 * and help through SetLayoutStates. Drawer opened and closed messages from the messenger hide both
 * panels or restore that choice, and OnResume reapplies it from the drawer's current state. The
 * two subscriptions made in OnCreateView are disposed in OnDestroy, so OnCreateView must have run
 * before OnDestroy.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.NoTileSelectedView")]
    public class NoTileSelectedView : SuspendableFragment
    {
        /// <summary>
        /// Held so OnDestroy can dispose them and end the drawer message handlers.
        /// </summary>
        private MvxSubscriptionToken iMessageDrawerOpenedToken;
        private MvxSubscriptionToken iMessageDrawerClosedToken;
        /// <summary>
        /// Cached in OnCreateView and read by the property handler, the messenger handlers and
        /// OnResume.
        /// </summary>
        private LinearLayout iLayoutSpinner;
        private LinearLayout iLayoutHelp;
        private DrawerLayout iDrawer;
        private RelativeLayout iDrawerContainer;

        /// <summary>
        /// Drawer views come from the activity, so the activity layout must contain view_drawer
        /// and view_drawer_container.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.no_tile_selected_view, null);

            var vm = this.ViewModel as NoTileSelectedViewModel;

            iLayoutSpinner = view.FindViewById<LinearLayout>(Resource.Id.layoutSpinner);
            iLayoutHelp = view.FindViewById<LinearLayout>(Resource.Id.layoutHelp);
            iDrawer = Activity.FindViewById<DrawerLayout>(Resource.Id.view_drawer);
            iDrawerContainer = Activity.FindViewById<RelativeLayout>(Resource.Id.view_drawer_container);


            vm.PropertyChanged += (sender, e) =>
            {
                // ShowProgress changes are ignored while the drawer is open so neither panel
                // reappears over it; the drawer-closed handler later applies the latest value.
                if (e.PropertyName == nameof(NoTileSelectedViewModel.ShowProgress) && !iDrawer.IsDrawerOpen(iDrawerContainer))
                {
                    SetLayoutStates(iLayoutSpinner, iLayoutHelp, vm.ShowProgress);
                }
            };

            var messenger = Mvx.Resolve<IMvxMessenger>();
            // Handlers run on the main thread because they change view visibility.
            this.iMessageDrawerOpenedToken = messenger.SubscribeOnMainThread<MessageDrawerOpened>(m =>
            {
                iLayoutHelp.Visibility = ViewStates.Gone;
                iLayoutSpinner.Visibility = ViewStates.Gone;
            });

            iMessageDrawerClosedToken = messenger.SubscribeOnMainThread<MessageDrawerClosed>(m =>
            {
                SetLayoutStates(iLayoutSpinner, iLayoutHelp, vm.ShowProgress);
            });

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            var viewModel = this.ViewModel as NoTileSelectedViewModel;

            // Visibility is recomputed from the drawer's current state rather than relying on
            // messages received before the pause.
            if (!iDrawer.IsDrawerOpen(iDrawerContainer))
            {
                SetLayoutStates(iLayoutSpinner, iLayoutHelp, viewModel.ShowProgress);
            }
            else
            {
                iLayoutHelp.Visibility = ViewStates.Gone;
                iLayoutSpinner.Visibility = ViewStates.Gone;
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            this.iMessageDrawerOpenedToken.Dispose();
            this.iMessageDrawerClosedToken.Dispose();
        }

        /// <summary>
        /// Exactly one panel is visible: true shows the spinner and hides help, false shows help
        /// and hides the spinner.
        /// </summary>
        private void SetLayoutStates(LinearLayout aSpinner, LinearLayout aHelp, bool aShowProgress)
        {
            aHelp.Visibility = aShowProgress ? ViewStates.Gone : ViewStates.Visible;
            aSpinner.Visibility = aShowProgress ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
