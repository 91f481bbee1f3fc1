/*
 * Base fragment that rebuilds its view model after recreation and suspends or resumes it alongside
 * the fragment. OnSaveInstanceState serialises ViewModelRequest into the bundle. In OnCreate,
 * TryToResurrectViewModelFromCache first takes a view model from the presenter's fragment cache,
 * otherwise reloads it from that saved request and re-registers the fragment in the cache. Derived
 * classes receive saved state through OnLoadInstanceState, which runs from both OnCreate and
 * OnCreateView whenever a bundle exists, so overrides must cope with two calls. OnCreateAnimation
 * lets the presenter cancel transitions and keeps a hardware layer while an animation runs.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Platform;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using Android.Views.Animations;
using Kazoo.Core.ViewModels.Types;
using Kazoo.Core;
using Kazoo.Core.Helpers;

namespace KazooAndroid
{
    public class SuspendableFragment : MvxFragment
    {
        protected FragmentPresenter Presenter => (FragmentPresenter)Mvx.Resolve<MvvmCross.Droid.Views.IMvxAndroidViewPresenter>();
        /// <summary>
        /// When this is null nothing is saved, so the request-based rebuild below can't happen
        /// after recreation.
        /// </summary>
        public MvxViewModelRequest ViewModelRequest { get; set; }

        // Unfortunately, this is not available in our custom version of the MvvmCross.Droid.Support.V4 SDK.
        // Hence, the implementation below is essentially a copy/paste of the default 5.1.0 implementation.
        public override void OnSaveInstanceState(Bundle outState)
        {
            if (ViewModelRequest != null)
            {
                var vmNav = Mvx.Resolve<IMvxNavigationSerializer>();
                var serializedRequest = vmNav.Serializer.SerializeObject(ViewModelRequest);
                // Stored under kRequestKey, which TryToResurrectViewModelFromCache reads back.
                outState.PutString(kRequestKey, serializedRequest);
            }

            base.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// With a non-null bundle this is called once from OnCreate and again from OnCreateView.
        /// </summary>
        protected virtual void OnLoadInstanceState(Bundle aState)
        {
            // Deliberately do nothing.  Implemented to allow derived classes to perform additional work.
        }

        // Unfortunately, this is not added in our build of the MvvmCross.Droid.Support.V4 SDK
        public override void OnCreate(Bundle savedInstanceState)
        {
            // Runs before base.OnCreate so the test below can see whether a view model was
            // recovered.
            TryToResurrectViewModelFromCache(savedInstanceState);
            // If nothing was recovered but the arguments still carry the MvvmCross request key,
            // the bundle is withheld by passing null, so the base does not restore from it.
            if ((ViewModel == null) &&
                (savedInstanceState != null) &&
                (Arguments != null) &&
                (Arguments.ContainsKey(kMvvmCrossKey)))
            {
                IModel model;
                if (Mvx.TryResolve<IModel>(out model))
                {
                    model.Log.Write("Workaround for resurfaced fragments issue.  Creating fragment without savedInstanceState Bundle");
                }

                base.OnCreate(null);
            }
            else
            {
                base.OnCreate(savedInstanceState);
            }

            if (savedInstanceState != null)
            {
                OnLoadInstanceState(savedInstanceState);
            }
        }

        private void TryToResurrectViewModelFromCache(Bundle savedInstanceState)
        {
            IMvxCachedFragmentInfo cachedFragmentInfo;

            // A cached view model, found by this fragment's Tag, takes priority over the saved
            // request.
            if (Presenter.IsCached(this))
            {
                Presenter.FragmentCacheConfiguration.TryGetValue(Tag, out cachedFragmentInfo);
                if (cachedFragmentInfo != null
                    && cachedFragmentInfo.CachedFragment != null
                    && cachedFragmentInfo.CachedFragment.ViewModel != null)
                {
                    this.ViewModel = cachedFragmentInfo.CachedFragment.ViewModel;
                }
            }
            // Reached only when the cache gave nothing and the bundle holds a request written by
            // OnSaveInstanceState.
            if (ViewModel == null && savedInstanceState != null && savedInstanceState.ContainsKey(kRequestKey))
            {
                // Essentially a copy/paste of the default TryResurrectFragment() implementation - the only difference
                // is that we mark the fragment as a member of the backstack if the navigation controller thinks it 
                // belongs there.
                var bundle = Mvx.Resolve<IMvxSavedStateConverter>().Read(savedInstanceState);
                var request = Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(savedInstanceState.GetString(kRequestKey));
                this.ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, bundle);
                var fragmentTag = Presenter.GetFragmentTag(request);
                // The fragment joins the back stack only when its container has one and the
                // request says it belongs there.
                bool addToBackstack = Presenter.ContainerHasBackstack(ContainerViewId) && NavigationHelper.ShouldAddToBackstack(request);
                var cache = Mvx.Resolve<IMvxMultipleViewModelCache>();
                // Any view model already cached for this type and tag is cleared, so the cache
                // holds only the rebuilt instance.
                cache.GetAndClear(request.ViewModelType, fragmentTag);
                cache.Cache(ViewModel, fragmentTag);
                Presenter.FragmentCacheConfiguration.RegisterFragmentToCache(fragmentTag, GetType(), request.ViewModelType, addToBackstack);
                // The entry registered just above is fetched back so it can point at this fragment
                // instance.
                Presenter.FragmentCacheConfiguration.TryGetValue(fragmentTag, out cachedFragmentInfo);
                cachedFragmentInfo.CachedFragment = this;           
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = base.OnCreateView(inflater, container, savedInstanceState);

            if (savedInstanceState != null)
            {
                OnLoadInstanceState(savedInstanceState);
            }

            return view;
        }

        // [27981] Taken from KZD.3.6.6 MvvMCross 3.5.2 release for workaround when Window animations are suppressed by the OS
        public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
        {
            // A null result means the transition runs with no animation.
            if (Presenter.ShouldCancelAnimation(this, (Android.App.FragmentTransit) transit, enter))
            {
                return null;
            }
            var result = base.OnCreateAnimation(transit, enter, nextAnim);
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
            {
                // When the base supplies nothing but a resource id was given, that animation is
                // loaded directly.
                if (result == null && nextAnim != 0)
                {
                    result = AnimationUtils.LoadAnimation(Activity, nextAnim);
                }

                // The hardware layer lasts only for the animation; OnAnimationEnd resets it.
                if (result != null && View != null && View.IsHardwareAccelerated)
                {
                    View.SetLayerType(LayerType.Hardware, null);
                    result.AnimationEnd += OnAnimationEnd;
                }
            }
            return result;
        }

        private void OnAnimationEnd(object sender, Animation.AnimationEndEventArgs args)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && View != null && View.IsHardwareAccelerated)
            {
                // The handler also unsubscribes itself, so the animation stops calling it.
                View.SetLayerType(LayerType.None, null);
                (sender as Animation).AnimationEnd -= OnAnimationEnd;
            }
        }

        protected virtual void OnSuspendViewModel()
        {
            if (ViewModel is ISuspendableViewModel)
            {
                (ViewModel as ISuspendableViewModel).Suspend();
            }
        }

        protected virtual void OnResumeViewModel()
        {
            if (ViewModel is ISuspendableViewModel)
            {
                (ViewModel as ISuspendableViewModel).Resume();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            // Resume follows the base call and suspend precedes base.OnPause, so the view model
            // only runs while the fragment is active.
            OnResumeViewModel();
        }

        public override void OnPause()
        {
            OnSuspendViewModel();
            base.OnPause();
        }

        public int ContainerViewId
        {
            // The fragment's own Id; it is the container checked for a back stack during
            // resurrection.
            get { return this.Id; }
        }

        private const string kRequestKey = "__savedvmrequest";
        /// <summary>
        /// The argument key tested in OnCreate, distinct from kRequestKey, which holds this class's
        /// own serialised request.
        /// </summary>
        private const string kMvvmCrossKey = "__mvxViewModelRequest";
    }
}
