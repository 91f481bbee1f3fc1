/*
 * Fragment-hosting activity that drives the app's fragment navigation through the MvvmCross
 * fragment cache. It relies on the presenter for tags, container ids, fragment managers,
 * animations and back-stack policy. Show registers the requested fragment, compares it with what
 * the container currently shows, and reuses or re-creates the cached fragment before replacing it
 * in a single transaction. Close and ClearFragments undo this by popping or removing fragments and
 * evicting their cache entries. The cache configuration comes from the presenter, so both share
 * one registry. The activity also suspends and resumes a suspendable view model with its
 * lifecycle, and routes the hardware volume keys to a volume view model it owns from OnCreate to
 * OnDestroy.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Converters;
using MvvmCross.Platform.Exceptions;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;


using FragmentManager = Android.Support.V4.App.FragmentManager;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using Fragment = Android.Support.V4.App.Fragment;

using MvvmCross.Droid.Shared.Caching;

using Kazoo.Core;
using Kazoo.Core.Helpers;

#endregion

namespace KazooAndroid
{
    public class SuspendableFragmentActivity   : MvxCachingFragmentCompatActivity
    {
        #region Fields
        /// <summary>
        /// Created in OnCreate and disposed in OnDestroy. While it is null, volume keys fall
        /// through to the base key handler.
        /// </summary>
        private VolumeViewModel iHardwareButtonsVolumeVM;
        /// <summary>
        /// Guards ExecutePendingTransactions against re-entry. If running pending transactions
        /// triggers a nested Show or CloseFragment, the nested call only commits and leaves
        /// execution to the outer call.
        /// </summary>
        private bool iExecutingPending;
        #endregion

        #region Properties
        protected FragmentPresenter Presenter
        {
            get { return (FragmentPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>(); }
        }
        #endregion

        #region Construction and Initialisation
        /// <summary>
        /// Hands back the presenter's configuration instead of building a new one, so the activity
        /// and the presenter see the same registrations.
        /// </summary>
        public override IFragmentCacheConfiguration BuildFragmentCacheConfiguration()
        {
            return Presenter.FragmentCacheConfiguration;
        }
        #endregion

        #region Public Methods
        public override bool Show(MvxViewModelRequest request, Bundle bundle, Type fragmentType, MvxFragmentAttribute fragmentAttribute)
        {
            string tag = Presenter.GetFragmentTag(request);
            int id = Presenter.GetFragmentContainerId(request);
            // A back-stack entry is wanted only when the target container keeps a back stack and
            // the navigation helper allows it for this request.
            bool hasBackStack = Presenter.ContainerHasBackstack(id) && NavigationHelper.ShouldAddToBackstack(request);
            FragmentManager manager = Presenter.FragmentManagerForContainer(id);

            // Registration returns false for a tag that is already registered, so an existing
            // entry keeps its original back-stack setting.
            FragmentCacheConfiguration.RegisterFragmentToCache(tag, fragmentType, request.ViewModelType, hasBackStack);

            IMvxCachedFragmentInfo requestedFragmentInfo;
            FragmentCacheConfiguration.TryGetValue(tag, out requestedFragmentInfo);

            IMvxCachedFragmentInfo currentFragmentInfo = null;
            // Finds the fragment currently in the container, so the replace-mode decision can
            // compare it with the requested one.
            Fragment current = manager.FindFragmentById(id);
            if (current != null)
                FragmentCacheConfiguration.TryGetValue(current.Tag, out currentFragmentInfo);

            if (requestedFragmentInfo == null)
            {
                throw new MvxException("Could not find tag: {0} in cache, you need to register it first.", tag);
            }

            FragmentReplaceMode fragmentReplaceMode = ShouldReplaceCurrentFragment(requestedFragmentInfo, currentFragmentInfo, bundle);

            // When the base comparison yields NoChange, no transaction is started and Show still
            // reports success.
            if (fragmentReplaceMode == FragmentReplaceMode.NoChange)
            {
                return true;
            }

            FragmentTransaction ft = manager.BeginTransaction();

            OnBeforeFragmentChanging(requestedFragmentInfo, ft);

            // The container id is stored on the info so CloseFragment can later find the right
            // fragment manager.
            requestedFragmentInfo.ContentId = id;

            // The cached instance is reused, with its arguments swapped for the new bundle, only
            // in ReplaceFragment mode. In any other mode, or when no instance is cached, a fresh
            // fragment is instantiated from its Java class name and the creation hook runs.
            if (requestedFragmentInfo.CachedFragment != null &&
                fragmentReplaceMode == FragmentReplaceMode.ReplaceFragment)
            {
                ((requestedFragmentInfo.CachedFragment as Fragment).Arguments).Clear();
                (requestedFragmentInfo.CachedFragment as Fragment).Arguments.PutAll(bundle);
            }
            else
            {
                requestedFragmentInfo.CachedFragment = Fragment.Instantiate(this, FragmentJavaName(requestedFragmentInfo.FragmentType), bundle) as IMvxFragmentView;

                OnFragmentCreated(requestedFragmentInfo, ft);
            }

            // Suspendable fragments are given the request that led to them.
            var suspendableFragment = requestedFragmentInfo.CachedFragment as SuspendableFragment;

            if (suspendableFragment != null)
            {
                suspendableFragment.ViewModelRequest = request;
            }

            // A fragment placed into an empty container is never added to the back stack;
            // otherwise popping it would leave the container empty. This also overwrites the
            // stored flag for later closes.
            requestedFragmentInfo.AddToBackStack = requestedFragmentInfo.AddToBackStack && current != null;

            ft.SetTransition(FragmentTransaction.TransitFragmentOpen);
            Presenter.SetFragmentAnimation(id, ft, requestedFragmentInfo.ViewModelType, requestedFragmentInfo.AddToBackStack);
            // Replaces using the info's tag, so the later FindFragmentByTag and back-stack name
            // checks in CloseFragment match this fragment.
            ft.Replace(requestedFragmentInfo.ContentId, requestedFragmentInfo.CachedFragment as Fragment, requestedFragmentInfo.Tag);

            // In ReplaceFragmentAndViewModel mode, the view model cached for this fragment is
            // evicted so the fragment gets a new one.
            if (fragmentReplaceMode == FragmentReplaceMode.ReplaceFragmentAndViewModel)
            {
            Mvx.GetSingleton<IMvxMultipleViewModelCache>().GetAndClear(requestedFragmentInfo.ViewModelType, GetTagFromFragment(requestedFragmentInfo.CachedFragment as Fragment));
            }

            if (requestedFragmentInfo.AddToBackStack)
            {
                ft.AddToBackStack(requestedFragmentInfo.Tag);
            }

            OnFragmentChanging(requestedFragmentInfo, ft);

            ft.Commit();

            if (!iExecutingPending)
            {
                iExecutingPending = true;
                manager.ExecutePendingTransactions();
                iExecutingPending = false;
            }

            OnFragmentChanged(requestedFragmentInfo);

            return true;
        }
        /// <summary>
        /// Closing the activity's own view model is handled as a back press. Because it calls
        /// base.OnBackPressed, the override below, and with it Presenter.ActivityClosing, is
        /// skipped.
        /// </summary>
        public override bool Close(IMvxViewModel viewModel)
        {
            if (viewModel == ViewModel)
            {
                base.OnBackPressed();
                return true;
            }

            IMvxCachedFragmentInfo cachedInfo;
            // Otherwise the view model is mapped to its fragment tag. False means neither the
            // activity nor a registered fragment owns it.
            FragmentCacheConfiguration.TryGetValue(Presenter.GetFragmentTag(viewModel), out cachedInfo);

            if (cachedInfo != null)
            {
                CloseFragment(cachedInfo);
                return true;
            }

            return false;
        }
        public void ClearFragments()
        {
            // Remove fragments from Cache. Don't destroy them yet.
            foreach (var fragment in GetCurrentCacheableFragments())
            {
                if (Presenter.IsCached(fragment))
                {
                    Presenter.RemoveFromCache(fragment.Tag);
                }
            }

            // Remove all fragments from Activity FragmentManager, so OnResume doesn't redisplay them
            var manager = SupportFragmentManager;
            // Null entries are skipped before the removals are queued.
            var allFragments = manager?.Fragments?.Where(f => f != null);
            if (allFragments != null && allFragments.Any())
            {
                using (FragmentTransaction ft = manager.BeginTransaction())
                {
                    foreach (var fragment in allFragments)
                    {
                        ft.Remove(fragment);
                    }

                    // Commits even after state has been saved, accepting that this removal may be
                    // lost if the activity is restored.
                    ft.CommitAllowingStateLoss();
                }

                // Runs the removal immediately, so the manager holds no fragments when this method
                // returns.
                manager.ExecutePendingTransactions();
            }
        }
        #endregion

        #region Fragment helper methods
        /// <summary>
        /// Flattens the support manager's top-level fragments and all of their descendants into one
        /// sequence, dropping nulls at the end.
        /// </summary>
        private IEnumerable<Fragment> GetAllFragments()
        {
            var fragments = new List<Fragment>();

            var parents = SupportFragmentManager?.Fragments ?? Enumerable.Empty<Fragment>();

            fragments.AddRange(parents);

            foreach (var parent in parents)
            {
                fragments.AddRange(GetChildFragments(parent));
            }

            return fragments.Where(f => f != null);
        }

        /// <summary>
        /// A fragment counts only if its type passes the cacheability check for this activity type
        /// and the presenter still holds it in the cache.
        /// </summary>
        protected override IEnumerable<Fragment> GetCurrentCacheableFragments()
        {
            return GetAllFragments()
                .Where(f => f.GetType().IsFragmentCacheable(GetType()) && Presenter.IsCached(f));
        }

        /// <summary>
        /// Walks depth-first: each child is followed by its own descendants. A null fragment or
        /// child manager yields an empty list.
        /// </summary>
        private IEnumerable<Fragment> GetChildFragments(Fragment aFragment)
        {
            List<Fragment> fragments = new List<Fragment>();

            var children = aFragment?.ChildFragmentManager?.Fragments?.Where(f => f != null);

            if (children != null && children.Any())
            {
                fragments.AddRange(children);
                foreach (var child in children)
                {
                    fragments.AddRange(GetChildFragments(child));
                }
            }

            return fragments;
        }
        /// <summary>
        /// If the fragment is no longer in its manager, the method returns early and its cache
        /// entry is left in place.
        /// </summary>
        private void CloseFragment(IMvxCachedFragmentInfo aFragmentInfo)
        {
            var manager = Presenter.FragmentManagerForContainer(aFragmentInfo.ContentId);
            var fragment = manager.FindFragmentByTag(aFragmentInfo.Tag);
            if (fragment == null)
            {
                return;
            }

            // Also cleanup any child fragments.
            foreach (var child in GetChildFragments(fragment))
            {
                // Child tags are evicted first, so nested cached fragments don't outlive their
                // parent in the cache.
                Presenter.RemoveFromCache(child.Tag);
            }


            // Pops only when this fragment's transaction is the top back-stack entry; otherwise a
            // plain remove leaves unrelated entries alone. For example, with stack [A, B], closing
            // B pops B, while closing A removes A directly.
            if (aFragmentInfo.AddToBackStack &&
                (manager.BackStackEntryCount > 0) &&
                (manager.GetBackStackEntryAt(manager.BackStackEntryCount - 1).Name == aFragmentInfo.Tag))
            {
                manager.PopBackStackImmediate(aFragmentInfo.Tag, FragmentManager.PopBackStackInclusive);
            }
            else
            {
                FragmentTransaction ft = manager.BeginTransaction();

                ft.SetTransition(FragmentTransaction.TransitFragmentClose);
                ft.Remove(fragment);
                ft.Commit();

                if (!iExecutingPending)
                {
                    iExecutingPending = true;
                    manager.ExecutePendingTransactions();
                    iExecutingPending = false;
                }
            }

            // The fragment's own cache entry is removed last, after it has left the manager.
            Presenter.RemoveFromCache(aFragmentInfo.Tag);
        }
        /// <summary>
        /// Builds the Java class name from the shared namespace constant and the C# type name; for
        /// example, a type named PlayerFragment becomes that namespace plus ".PlayerFragment".
        /// Fragment.Instantiate in Show relies on a Java class of exactly that name.
        /// </summary>
        protected override string FragmentJavaName(Type fragmentType)
        {
            return string.Format("{0}.{1}", KazooAndroid.kJavaNamespace, fragmentType.Name);
        }
        #endregion

        #region Overridden Methods
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Created only once; an existing instance is kept.
            if (iHardwareButtonsVolumeVM == null)
            {
                iHardwareButtonsVolumeVM = new VolumeViewModel(Mvx.Resolve<IModel>());
            }
        }
        protected virtual void OnSuspendViewModel()
        {
            if (ViewModel is Kazoo.Core.ViewModels.Types.ISuspendableViewModel)
            {
                (ViewModel as Kazoo.Core.ViewModels.Types.ISuspendableViewModel).Suspend();
            }
        }
        protected virtual void OnResumeViewModel()
        {
            if (ViewModel is Kazoo.Core.ViewModels.Types.ISuspendableViewModel)
            {
                (ViewModel as Kazoo.Core.ViewModels.Types.ISuspendableViewModel).Resume();
            }
        }
        protected override void OnResume()
        {
            base.OnResume();
            OnResumeViewModel();
        }
        protected override void OnPause()
        {
            OnSuspendViewModel();
            base.OnPause();
        }
		/// <summary>
		/// Tells the presenter the activity is closing before the base class handles the back
		/// press.
		/// </summary>
		public override void OnBackPressed()
		{
			Presenter.ActivityClosing(this);
			base.OnBackPressed();
        }


        /// <summary>
        /// Disposes the volume view model before the base destroy; clearing the field turns
        /// volume-key handling off.
        /// </summary>
        protected override void OnDestroy()
        {
            if (iHardwareButtonsVolumeVM != null)
            {
                iHardwareButtonsVolumeVM.Dispose();
                iHardwareButtonsVolumeVM = null;
            }
            base.OnDestroy();
        }
            
        /// <summary>
        /// Volume up and down are consumed and run the increment or decrement command with a null
        /// parameter. Other keys, or any key when no volume view model exists, go to the base
        /// handler.
        /// </summary>
        public override bool OnKeyDown(Keycode aKeyCode, KeyEvent e)
        {
            if (iHardwareButtonsVolumeVM != null)
            {
                if (aKeyCode == Android.Views.Keycode.VolumeDown)
                {
                    iHardwareButtonsVolumeVM.CommandDecrement.Execute(null);
                    return true;
                }
                if (aKeyCode == Android.Views.Keycode.VolumeUp)
                {
                    iHardwareButtonsVolumeVM.CommandIncrement.Execute(null);
                    return true;
                }
            }
            return base.OnKeyDown(aKeyCode, e);
        }
        #endregion
    }
}
