/*
 * Decides where each view model's fragment is shown in the current activity: as a dialog, as a
 * selected tab, or in one of several container frames chosen from the view model type, its media
 * metadata and which container views exist right now. Showing tries a dialog, then a tab, then
 * base fragment placement, and afterwards may show a wrapped companion request for the bottom
 * right of the split view. Closing tries a dialog, then a tab, and otherwise closes any companion
 * and the base fragment; it then notifies the navigation controller and drops the fragment's cache
 * entry by tag. Open dialogs are tracked by view model, and three navigation-controller
 * observables are mirrored into boolean properties. Fragment managers and container views are
 * looked up again on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reflection;
using Android.Content;
using Android.Support.V4.App;
using Android.Views;
using KazooAndroid.Caching;
using KazooAndroid.Controls;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using Android.Support.V4.Widget;
using Kazoo.Core;
using Kazoo.Core.Helpers;
using Kazoo.Core.Models;
using Kazoo.Core.Playlists;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.Views;
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class FragmentPresenter : MvxFragmentsPresenter
    {
        readonly IModel iModel;
        /// <summary>
        /// Maps each shown dialog's view model to the random tag it was shown under;
        /// TryCloseDialogFragment looks the dialog up by this tag, and DialogDismissed removes the
        /// entry.
        /// </summary>
        readonly IDictionary<IMvxViewModel, string> iDialogFragments;
        /// <summary>
        /// Built from the given view assemblies and used to map a view model type to its registered
        /// fragment type.
        /// </summary>
        readonly FragmentHostRegistrationSettings iFragmentHostRegistrationSettings;
        /// <summary>
        /// Fragment cache keyed by the tags produced by GetFragmentTag; IsCached, RemoveFromCache
        /// and CloseTopLevelSplitViewContent read or change it.
        /// </summary>
        readonly KazooFragmentCacheConfiguration iFragmentCacheConfiguration;
        /// <summary>
        /// Handles to the constructor's subscriptions, which keep the CanXxx properties updated.
        /// </summary>
        readonly IDisposable iSubscriptionMainFrameCanNavigateBack;
        readonly IDisposable iSubscriptionMainFrameCanNavigateRoot;
        readonly IDisposable iSubscriptionSplitViewCanNavigateBack;
        readonly IDisposable iSubscriptionNavigating;

        public FragmentPresenter(IModel aModel, IEnumerable<Assembly> aAndroidViewAssemblies)
            : base(aAndroidViewAssemblies)
        {
            iModel = aModel;
            iModel.Log.Write("Created FragmentPresenter");

            iFragmentCacheConfiguration = new KazooFragmentCacheConfiguration(iModel.Log);
            iFragmentHostRegistrationSettings = new FragmentHostRegistrationSettings(aAndroidViewAssemblies);

            iDialogFragments = new Dictionary<IMvxViewModel, string>();


            // Each subscription copies the latest value pushed by the navigation controller into
            // the matching property, so the property holds the last value received rather than
            // querying on demand.
            iSubscriptionMainFrameCanNavigateBack =
                iModel.NavigationController.CanMainFrameNavigateBack.Subscribe(
                    b => { CanMainFrameNavigateBack = b; });

            iSubscriptionMainFrameCanNavigateRoot =
                iModel.NavigationController.CanMainFrameNavigateRoot.Subscribe(
                    b => { CanMainFrameNavigateRoot = b; });

            iSubscriptionSplitViewCanNavigateBack =
                iModel.NavigationController.CanSplitViewNavigateBack.Subscribe(
                    b => { CanSplitViewNavigateBack = b; });
        }

        public IFragmentCacheConfiguration FragmentCacheConfiguration
        {
            get { return iFragmentCacheConfiguration; }
        }

        /// <summary>
        /// True only when the fragment is non-null, has a tag, and the cache holds an entry under
        /// that tag; the cached info itself is discarded.
        /// </summary>
        public bool IsCached(Fragment aFragment)
        {
            IMvxCachedFragmentInfo location;
            return (aFragment != null && aFragment.Tag != null && iFragmentCacheConfiguration.TryGetValue(aFragment.Tag, out location));
        }

        /// <summary>
        /// Once removed, a later TryCloseDialogFragment for this view model returns false and
        /// closing falls through to the tab and base paths.
        /// </summary>
        public void DialogDismissed(SuspendableDialogFragment aDialogFragment)
        {
            if (iDialogFragments.ContainsKey(aDialogFragment.ViewModel))
            {
                iDialogFragments.Remove(aDialogFragment.ViewModel);
            }
        }

        /// <summary>
        /// The tag is the request's navigation Id, or the view model type's full name when there
        /// are no parameters; for wrapped view models the extraction is retried as
        /// NavigationParameters. Example: a request for a type with no parameters gets its
        /// namespace-qualified type name.
        /// </summary>
        public string GetFragmentTag(MvxViewModelRequest aRequest)
        {
            var navigationParams = aRequest.ExtractNavigationParameters();

            if (navigationParams == null && typeof(IWrappedMediaEndpointViewModel).IsAssignableFrom(aRequest.ViewModelType))
            {
                navigationParams = aRequest.ExtractNavigationParameters<NavigationParameters>();
            }

            return navigationParams != null ? navigationParams.Id : aRequest.ViewModelType.FullName;
        }

        /// <summary>
        /// Must give the same tag as the request overload for the same fragment, because closing
        /// removes cache entries by this tag; a wrapped view model uses its inner view model's Id
        /// plus the suffix, matching the Id set on the cloned parameters in
        /// GetTopLevelSplitViewContentRequest.
        /// </summary>
        public string GetFragmentTag(IMvxViewModel aViewModel)
        {
            if (aViewModel is INavigableViewModel)
            {
                return ((INavigableViewModel)aViewModel).Parameters.Id;
            }
            if (aViewModel is IWrappedMediaEndpointViewModel)
            {
                // The suffix must match the one appended when building wrapped requests.
                return ((IWrappedMediaEndpointViewModel)aViewModel).ViewModel.Parameters.Id
                    + WrappedTopLevelViewModelLoader.kWrappedParametersSuffix;
            }

            return aViewModel.GetType().FullName;
        }

        /*
        * Activity handling
        */

        protected override void ShowActivity(MvxViewModelRequest request, MvxViewModelRequest fragmentRequest = null)
        {
            base.ShowActivity(request, fragmentRequest);
        }

        /// <summary>
        /// The base close runs first, then the navigation controller is told the view model has
        /// gone.
        /// </summary>
        protected override void CloseActivity(IMvxViewModel aViewModel)
        {
            base.CloseActivity(aViewModel);

            iModel.NavigationController.ViewModelClosed( aViewModel );
        }

        /// <summary>
        /// Notifies the navigation controller of the activity's own view model and, for suspendable
        /// activities, clears their fragments; CloseFragment calls this before finishing the
        /// activity.
        /// </summary>
        public void ActivityClosing(MvxAppCompatActivity aActivity)
        {
            iModel.NavigationController.ViewModelClosed(aActivity.ViewModel);

            if (aActivity is SuspendableFragmentActivity)
            {
                ((SuspendableFragmentActivity)aActivity).ClearFragments();
            }

        }

        /*
         * Fragment handling
         */

        protected override void ShowFragment(MvxViewModelRequest aRequest)
        {
            var navigationParams = aRequest.ExtractNavigationParameters();

            iModel.Log.Write("FragmentPresenter.Show - FragmentTag: "+GetFragmentTag(aRequest)+", Id:"+(navigationParams != null ? navigationParams.Id : null) + ", ParentId:" + (navigationParams != null ? navigationParams.ParentId : null) + ", Type:"+aRequest.ViewModelType);

            // In a layout with no right-hand view, a blank request shows nothing: a BlankViewModel
            // is built from the request's parameters (null Parameters if they are not
            // NavigationParameters) and reported as loaded so the navigation controller still sees
            // it.
            if (aRequest.ViewModelType == typeof(BlankViewModel) && RightView == null)
            {
                var lParams = aRequest.ExtractNavigationParameters();
                var existingEntry = iModel.NavigationController.FindEntry(lParams.Id);

                var blankViewModel = new BlankViewModel
                {
                    Parameters = lParams as NavigationParameters
                };

                iModel.NavigationController.ViewModelLoaded(blankViewModel,true);

                return;
            }

            // A dialog skips both the tab and base paths, but the split-view companion check below
            // still runs.
            var lIsDialog = TryShowDialogFragment(aRequest);

            var lIsTabViewModel = false;

            if (!lIsDialog)
            {
                if (!TryShowTab(aRequest))
                {
                    base.ShowFragment(aRequest);
                }
                else
                {
                    lIsTabViewModel = true;
                }
            }

            // Runs whichever branch showed the request, so any matching companion content is also
            // shown.
            TryShowTopLevelSplitViewContent(aRequest);

            // The tab's view model is taken from the navigation controller's entry for the request
            // Id, so that entry is expected to exist already.
            if (lIsTabViewModel)
            {
                var lParams = aRequest.ExtractNavigationParameters();
                var lExistingEntry = iModel.NavigationController.FindEntry(lParams.Id);

                iModel.NavigationController.ViewModelLoaded(lExistingEntry.ViewModel,true);
            }

            // When navigating to the news item or show update page, close the drawer
            if (aRequest.ViewModelType == typeof(NewsItemViewModel) ||
                aRequest.ViewModelType == typeof(ShowUpdateViewModel))
            {
                (Activity as KazooView).CloseDrawer();
            }
        }

        /// <summary>
        /// Returns a request for the wrapped companion content, or null. Only types with a wrapped
        /// type qualify, and only when their registered fragment is MyMusicListView or
        /// MyPlaylistsListView. The parameters are cloned and the suffix appended to the Id, so Id
        /// "abc" gives the companion "abc" plus the suffix as its tag. Music content is returned
        /// only when the target fragment manager holds no fragments at all; playlist content only
        /// when no fragment already has that tag.
        /// </summary>
        MvxViewModelRequest GetTopLevelSplitViewContentRequest(MvxViewModelRequest aRequest)
        {
            // Check whether this fragment has content for the bottom right of the split-view i.e. volume control.
            Type lWrappedViewModelType = WrappedTopLevelViewModelLoader.GetWrappedViewModelType(aRequest.ViewModelType);

            if (lWrappedViewModelType != null)
            {
                var lParams = aRequest.ExtractNavigationParameters();

                Do.Assert(lParams != null);

                var lExistingEntry = iModel.NavigationController.FindEntry(lParams.Id);

                Do.Assert(lExistingEntry != null && lExistingEntry.ViewModel != null);

                var fragmentType = GetFragmentTypeForViewModel(lExistingEntry.ViewModel);

                bool lShouldShowWrappedContent = fragmentType == typeof(MyMusicListView);
                bool lShouldShowWrappedPlaylistContent = fragmentType == typeof(MyPlaylistsListView);

                if (lShouldShowWrappedContent || lShouldShowWrappedPlaylistContent)
                {
                    var clonedParameters = lParams.Clone();
                    clonedParameters.Id = lParams.Id + WrappedTopLevelViewModelLoader.kWrappedParametersSuffix;

                    var lWrappedRequest = lWrappedViewModelType.CreateMvxViewModelRequest(clonedParameters);

                    // The container comes from the same rules as any show, so a wrapped type lands
                    // in TopLevelContentFrame unless a later rule in GetFragmentContainerId
                    // overrides it.
                    var containerViewId = GetFragmentContainerId(lWrappedRequest);

                    var fragmentManager = FragmentManagerForContainer(containerViewId);

                    // With no fragment manager available for that container, no companion request
                    // is produced.
                    if (fragmentManager != null)
                    {
                        if (lShouldShowWrappedContent && fragmentManager.Fragments.Count() == 0)
                        {
                            return lWrappedRequest;
                        }
                        else if (lShouldShowWrappedPlaylistContent &&
                            !fragmentManager.Fragments.Any(f => f.Tag == clonedParameters.Id))
                        {
                            return lWrappedRequest;
                        }
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// Dialog close first, then tab close, otherwise the companion and the base fragment;
        /// whatever path was taken, the navigation controller is then notified and the cache entry
        /// for the tag removed.
        /// </summary>
        protected override void CloseFragment(IMvxViewModel aViewModel)
        {
            var lNavigable = aViewModel as INavigableViewModel;

            iModel.Log.Write("FragmentPresenter.Close - FragmentTag: "+GetFragmentTag(aViewModel)+", Id:"+(lNavigable != null ? lNavigable.Parameters.Id : null) + ", ParentId:" + (lNavigable != null ? lNavigable.Parameters.ParentId : null) + ", Type:"+aViewModel.GetType());

            if (!TryCloseDialogFragment(aViewModel))
            {
                if (!TryCloseTabFragment(aViewModel))
                {
                    CloseTopLevelSplitViewContent(aViewModel);
                    base.CloseFragment(aViewModel);
                }
            }

            iModel.NavigationController.ViewModelClosed(aViewModel);

            RemoveFromCache(GetFragmentTag(aViewModel));

            // ActivityClosing runs before Finish so the navigation controller is notified and
            // fragments are cleared while the activity still exists.
            if (aViewModel is TicketCreatedViewModel)
            {
                // When navigating away from the help page, close the activity
                ActivityClosing(Activity);
                Activity.Finish();
            }
        }


        /// <summary>
        /// Returns false for non-tab view models or when there is no tab host, letting
        /// CloseFragment fall back to the base close.
        /// </summary>
        bool TryCloseTabFragment(IMvxViewModel aViewModel)
        {
            var tab = aViewModel as ITabViewModel;

            if (tab != null)
            {
                var host = CurrentTabsViewHost;

                if (host != null)
                {
                    host.Remove(tab);
                    var key = GetFragmentTag(aViewModel);
                    RemoveFromCache(key);
                    return true;
                }
            }

            return false;
        }

        void CloseTopLevelSplitViewContent(IMvxViewModel aViewModel)
        {
            // When closing the fragment that loaded some right hand fragment content (i.e. volume control),
            // ensure that the fragment we created for the volume control is also closed.

            if (WrappedTopLevelViewModelLoader.GetWrappedViewModelType(aViewModel.GetType()) != null)
            {
                // The companion is found through its cache entry under the parent's tag plus the
                // suffix, and its view model is read from the cached fragment as an IMvxView.
                var tag = GetFragmentTag(aViewModel) + WrappedTopLevelViewModelLoader.kWrappedParametersSuffix;

                IMvxCachedFragmentInfo location;
                iFragmentCacheConfiguration.TryGetValue(tag, out location);

                var wrappedViewModel = (location != null ? ((IMvxView)location.CachedFragment)?.ViewModel : null);

                if (wrappedViewModel != null)
                {
                    // Re-enters CloseFragment, so the companion also gets the controller
                    // notification and cache removal.
                    CloseFragment(wrappedViewModel);
                }
            }
        }

        public void RemoveFromCache(string aTag)
        {
            iFragmentCacheConfiguration.Remove(aTag);
        }

        /// <summary>
        /// Only fragment types deriving from SuspendableDialogFragment are shown as dialogs; a type
        /// with no registration gives false because IsAssignableFrom returns false for null. The
        /// dialog is created with its parameterless constructor and its view model loaded directly
        /// from the request.
        /// </summary>
        bool TryShowDialogFragment(MvxViewModelRequest aRequest)
        {
            var fragmentType = iFragmentHostRegistrationSettings.GetFragmentTypeAssociatedWith(aRequest.ViewModelType);

            if (typeof(SuspendableDialogFragment).IsAssignableFrom(fragmentType))
            {
                var dialog = Activator.CreateInstance(fragmentType) as SuspendableDialogFragment;

                dialog.ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(aRequest, null);

                // A fresh GUID tag per dialog keeps dialogs of the same type apart in the fragment
                // manager.
                var fragmentTag = Guid.NewGuid().ToString();

                iDialogFragments.Add(dialog.ViewModel, fragmentTag);

                dialog.Show(DialogFragmentManager, fragmentTag);
                return true;
            }

            return false;
        }

        /// <summary>
        /// For tab view model types, the tab with the request's Id is selected and the request
        /// handed to its fragment; true is returned even if no fragment ended up selected.
        /// </summary>
        bool TryShowTab(MvxViewModelRequest aRequest)
        {
            if (ViewModelLogic.IsTabViewModel(aRequest.ViewModelType))
            {
                var host = CurrentTabsViewHost;

                Do.Assert(host != null);

                var lParams = aRequest.ExtractNavigationParameters();
                host.Select(lParams.Id);

                var fragment = host.SelectedFragment;

                if (fragment != null)
                {
                    fragment.ViewModelRequest = aRequest;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Show re-enters the presenter, so the companion request passes through ShowFragment like
        /// any other request.
        /// </summary>
        void TryShowTopLevelSplitViewContent(MvxViewModelRequest aRequest)
        {
            // Check whether this fragment has content for the bottom right of the split-view i.e. volume control.
            var request = GetTopLevelSplitViewContentRequest(aRequest);

            if (request != null)
            {
                Show(request);
            }
        }


        /// <summary>
        /// Returns true whenever the view model is tracked, even if the dialog can no longer be
        /// found and only a log line is written, so CloseFragment never tries the tab or base close
        /// for it; the entry itself is left for DialogDismissed.
        /// </summary>
        bool TryCloseDialogFragment(IMvxViewModel aViewModel)
        {
            if (iDialogFragments.ContainsKey(aViewModel))
            {
                var fragmentTag = iDialogFragments[aViewModel];

                var dialogFragment =
                    DialogFragmentManager?.FindFragmentByTag(fragmentTag) as SuspendableDialogFragment;

                if (dialogFragment == null)
                {
                    iModel.Log.With("KazooAndroid", "FragmentPresenter")
                        .Write("Failed to find dialog with the id: " + fragmentTag + " for type " + aViewModel.GetType().Name);
                }
                else
                {
                    dialogFragment.Dismiss();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Tab view models resolve their view type through NavigationHelper and the MvvmCross views
        /// container; every other view model uses the registration settings.
        /// </summary>
        public Type GetFragmentTypeForViewModel(IMvxViewModel aViewModel)
        {
            if (aViewModel is ITabViewModel)
            {
                var viewFinder = Mvx.Resolve<IMvxViewsContainer>();
                return NavigationHelper.GetTabViewType(aViewModel as ITabViewModel, viewFinder);
            }

            return iFragmentHostRegistrationSettings.GetFragmentTypeAssociatedWith(aViewModel.GetType());
        }

        // Because we are using non standard navigation technique, that does not use the back button
        // we need to swap the exit and enter animations around.
        public void SetFragmentAnimation(int aContainerViewId,
                                         FragmentTransaction aTransaction,
                                         Type aViewModelType,
                                         bool aIsAddingToBackstack)
        {
            // Animations are set as enter, exit, pop enter, pop exit.
            switch (aContainerViewId)
            {
                // No animations in these cases
                case Resource.Id.BottomLeftView:
                case Resource.Id.TransportControlsFooter:
                case Resource.Id.VolumeControlFooter:
                    break;
                default:
                    // Back-stack additions and search views enter from the top and exit to the
                    // bottom; other transactions have no enter or exit animation but keep the same
                    // pop animations.
                    if (aIsAddingToBackstack || ViewModelLogic.IsSearchViewModel(aViewModelType))
                    {
                        aTransaction.SetCustomAnimations(
                            Resource.Animation.from_top, Resource.Animation.to_bottom,
                            Resource.Animation.from_bottom, Resource.Animation.to_top);
                    }
                    else
                    {
                        aTransaction.SetCustomAnimations(
                            0, 0,
                            Resource.Animation.from_bottom, Resource.Animation.to_top);
                    }
                break;
            }
        }

        // Controls whether or not the animation is played when starting / ending
        public bool ShouldCancelAnimation(SuspendableFragment aFragment, Android.App.FragmentTransit aTransit, bool aEnter)
        {
            var navigation = iModel.NavigationController;

            var parameters = (aFragment?.ViewModel as INavigableViewModel)?.Parameters;

            // Example: aEnter false with FragmentOpen makes both flags true, so either
            // PreventAnimationOnOpen or PreventAnimationOnClose cancels the animation; aEnter true
            // with FragmentClose also sets both.
            var isExit = aEnter || aTransit == Android.App.FragmentTransit.FragmentOpen;
            var isEnter = !aEnter || aTransit == Android.App.FragmentTransit.FragmentClose;

            // Fragments whose view model is not navigable never have their animation cancelled.
            bool shouldDisableAnim = parameters != null && ((isExit && parameters.PreventAnimationOnOpen)
                || (isEnter && parameters.PreventAnimationOnClose));

            return shouldDisableAnim;
        }

        /// <summary>
        /// Updated by the constructor's subscriptions; they hold the last value the navigation
        /// controller pushed.
        /// </summary>
        public bool CanMainFrameNavigateBack { get; set; }
        public bool CanMainFrameNavigateRoot { get; set; }
        public bool CanSplitViewNavigateBack { get; set; }

        /// <summary>
        /// These three methods forward to the navigation controller, which decides what actually
        /// changes.
        /// </summary>
        public void MainFrameNavigateBack()
        {
            iModel.NavigationController.MainFrameNavigateBack();
        }

        public void MainFrameNavigateRoot()
        {
            iModel.NavigationController.MainFrameNavigateRoot();
        }

        public void SplitViewNavigateBack()
        {
            iModel.NavigationController.SplitViewNavigateBack();
        }

        /// <summary>
        /// Only these three containers keep a back stack; the footers, BottomLeftView and
        /// BottomRightView do not.
        /// </summary>
        public bool ContainerHasBackstack(int aContainerId)
        {
            return (aContainerId == Resource.Id.TopLevelNavigationContentLayout
                 || aContainerId == Resource.Id.TopLevelContentFrame
                 || aContainerId == Resource.Id.RequestTicketContentFrame);
        }

        public int GetFragmentContainerId(MvxViewModelRequest aRequest)
        {
            return GetFragmentContainerId(aRequest.ViewModelType, aRequest.ExtractRequestMetadata());
        }

        /// <summary>
        /// Only media endpoint view models supply metadata; any other view model passes null, which
        /// skips the metadata rules.
        /// </summary>
        public int GetFragmentContainerId(IMvxViewModel aViewModel)
        {
            return GetFragmentContainerId(aViewModel.GetType(), (aViewModel as IMediaEndpointViewModel)?.Metadata);
        }

        /// <summary>
        /// Rules run in order and later ones override earlier ones, so footer types always win. The
        /// start is BottomRightView for direct search children, else
        /// TopLevelNavigationContentLayout, and wrapped types move to TopLevelContentFrame.
        /// </summary>
        int GetFragmentContainerId(Type aViewModelType, IMediaDatum aMetadata)
        {
            int lContainerId = ViewModelLogic.IsDirectSearchChild(aViewModelType)? Resource.Id.BottomRightView : Resource.Id.TopLevelNavigationContentLayout;

            var model = Mvx.Resolve<IModel>();

            if (typeof(IWrappedMediaEndpointViewModel).IsAssignableFrom(aViewModelType))
            {
                // Wrapped content always populates the left frame
                lContainerId = Resource.Id.TopLevelContentFrame;
            }

            // Metadata rules apply only when a left view exists.
            if (typeof(IMediaEndpointViewModel).IsAssignableFrom(aViewModelType) && aMetadata != null && LeftView != null)
            {
                // When the browse-artist check matches, the method returns at once, skipping every
                // later override, including the ticket frame and footers.
                if (model.TagManager.IsQobuzBrowseArtist(aMetadata))
                {
                    return lContainerId;
                }
                else if (model.TagManager.IsExpandable(aMetadata))
                {
                    lContainerId = Resource.Id.TopLevelContentFrame;
                }
                else if (aViewModelType == typeof(EditPlaylistViewModel) || aViewModelType.GetTypeInfo().IsSubclassOf(typeof(EditPlaylistViewModel))
                    || aMetadata.GetFilteredType(model.TagManager).Count == 2 && aViewModelType != typeof(ContainerInformationViewModel)
                    || model.TagManager.IsTracksTab(aMetadata))
                {
                    if (RightView != null)
                    {
                        lContainerId = Resource.Id.BottomLeftView;
                    }
                    else
                    {
                        lContainerId = Resource.Id.TopLevelContentFrame;
                    }
                }
            }

            // Whenever the activity has a request ticket frame, it overrides everything chosen so
            // far except the checks below.
            if (RequestTicketContentFrame != null)
            {
                lContainerId = Resource.Id.RequestTicketContentFrame;
            }

            if (RightView != null)
            {
                if (aViewModelType == typeof(BlankViewModel))
                {
                    lContainerId = Resource.Id.BottomLeftView;
                }
            }

            // Example: NowPlayingFooterViewModel inside the ticket activity still ends in
            // NowPlayingFooter, because this check comes after the ticket frame rule.
            if (aViewModelType == typeof(NowPlayingFooterViewModel))
            {
                lContainerId = Resource.Id.NowPlayingFooter;
            }

            if (typeof(TransportControlsViewModelBase).IsAssignableFrom(aViewModelType))
            {
                lContainerId = Resource.Id.TransportControlsFooter;
            }

            if (typeof(VolumeControlViewModelBase).IsAssignableFrom(aViewModelType))
            {
                lContainerId = Resource.Id.VolumeControlFooter;
            }

            return lContainerId;
        }

        /// <summary>
        /// With a tab selected, the left and right content frames live in that tab's child fragment
        /// manager; BottomRightView uses the search manager, and everything else the activity's
        /// support manager, including TopLevelContentFrame when no tab is selected.
        /// </summary>
        public FragmentManager FragmentManagerForContainer(int aContainerId)
        {
            if (TabsFragmentManager != null)
            {
                if (aContainerId == Resource.Id.TopLevelContentFrame ||
                    aContainerId == Resource.Id.BottomLeftView)
                {
                    return TabsFragmentManager;
                }
            }

            if (aContainerId == Resource.Id.BottomRightView)
            {
                return SearchFragmentManager;
            }

            return ContentFragmentManager;
        }

        // Here we are fetching fragment managers from different parts of the view hierarchy.
        // We cannot cache these because they may change at runtime i.e. if the device is rotated

        FragmentManager ContentFragmentManager => Activity?.SupportFragmentManager;

        /// <summary>
        /// Null whenever there is no tab host or it has no selected fragment.
        /// </summary>
        FragmentManager TabsFragmentManager => CurrentTabsViewHost?.SelectedFragment?.ChildFragmentManager;

        FragmentManager SearchFragmentManager => ContentFrame?.ChildFragmentManager;

        /// <summary>
        /// Dialogs go on the activity's own manager rather than inside a tab or frame.
        /// </summary>
        FragmentManager DialogFragmentManager => ContentFragmentManager;


        /// <summary>
        /// Resolved from the current top activity on each access; null when that activity is not a
        /// SuspendableFragmentActivity, which also makes every derived manager and view null.
        /// </summary>
        SuspendableFragmentActivity Activity =>
            Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity as SuspendableFragmentActivity;

        /// <summary>
        /// Because "as" binds tighter than "??", a search frame that exists but is not a tab host
        /// leads straight to the activity rather than to the content frame.
        /// </summary>
        ITabsViewHost CurrentTabsViewHost =>
            (SearchFrame ?? ContentFrame) as ITabsViewHost ?? Activity as ITabsViewHost;

        // These are the three main containers for the view hierarchy and are used for placing fragments.

        View LeftView => ContentView?.FindViewById(Resource.Id.TopLevelContentFrame);

        /// <summary>
        /// Non-null only in the split layout; several container choices depend on it.
        /// </summary>
        View RightView => ContentView?.FindViewById(Resource.Id.BottomLeftView);

        View SearchView => ContentView?.FindViewById(Resource.Id.BottomRightView);

        /// <summary>
        /// The search frame is found through the content frame's child manager, so it requires
        /// ContentFrame.
        /// </summary>
        SuspendableFragment SearchFrame => SearchFragmentManager?.FindFragmentById(Resource.Id.BottomRightView) as SuspendableFragment;

        /// <summary>
        /// The fragment hosted in TopLevelNavigationContentLayout on the activity's manager; its
        /// view is the root used for LeftView, RightView and SearchView.
        /// </summary>
        SuspendableFragment ContentFrame => ContentFragmentManager?.FindFragmentById(Resource.Id.TopLevelNavigationContentLayout) as SuspendableFragment;

        /// <summary>
        /// Looked up on the activity rather than ContentView, so it is non-null whenever the
        /// activity's layout contains that id.
        /// </summary>
        View RequestTicketContentFrame => Activity?.FindViewById(Resource.Id.RequestTicketContentFrame);

        // This is the root of the view hierarchy we use for getting other views

        View ContentView => ContentFrame?.View;

    }
}
