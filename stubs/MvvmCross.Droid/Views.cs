// Stand-in for MvvmCross 5's Android views (MvvmCross.Droid.Views, .Support.V4, .Support.V7.AppCompat,
// .Droid.Shared): activity and fragment bases holding their view model and binding context, the caching
// fragment host activity, and the caching fragment pager adapter.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;

namespace MvvmCross.Droid.Views
{
    /// <summary>A fragment that shows a view model.</summary>
    public interface IMvxFragmentView : IMvxView, IMvxBindingContextOwner
    {
        string UniqueImmutableCacheTag { get; }
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    /// <summary>
    /// An activity showing a view model: the view model comes from the presenter's request in the
    /// intent (or is set before it starts); the binding context's data context follows it.
    /// </summary>
    public class MvxAppCompatActivity : Android.Support.V7.App.AppCompatActivity, IMvxView, IMvxBindingContextOwner, IMvxLayoutInflaterHolder
    {
        public const string ExtrasKey = "MvxLaunchData";
        public MvxAppCompatActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, this);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        protected override void OnCreate(Bundle aBundle)
        {
            if (ViewModel == null && Intent?.GetStringExtra(ExtrasKey) is string launch)
            {
                var request = Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(launch);
                ViewModel = Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            }
            base.OnCreate(aBundle);
        }

        /// <summary>Sets the content view, inflated with its views bound to this activity's view model.</summary>
        public override void SetContentView(int aLayoutResId)
        {
            var view = ((IMvxAndroidBindingContext)BindingContext).BindingInflate(aLayoutResId, null);
            SetContentView(view);
        }

        protected override void OnDestroy()
        {
            BindingContext.ClearAllBindings();
            base.OnDestroy();
        }
    }

    /// <summary>How a requested fragment differs from the one shown in its container.</summary>
    public interface IMvxFragmentHost
    {
        bool Show(MvxViewModelRequest aRequest, Bundle aBundle, Type aFragmentType, MvxFragmentAttribute aFragmentAttribute);
        bool Close(IMvxViewModel aViewModel);
    }

    /// <summary>
    /// An activity hosting fragments that shows each requested fragment in its container, keeping the
    /// fragments (and their view models) in a cache by tag so a fragment shown again is reused.
    /// </summary>
    public class MvxCachingFragmentCompatActivity : MvxAppCompatActivity, IMvxFragmentHost
    {
        private IFragmentCacheConfiguration iFragmentCacheConfiguration;

        protected enum FragmentReplaceMode
        {
            NoReplace,
            ReplaceFragment,
            ReplaceFragmentAndViewModel,
            NoChange = NoReplace,
        }

        public IFragmentCacheConfiguration FragmentCacheConfiguration => iFragmentCacheConfiguration ?? (iFragmentCacheConfiguration = BuildFragmentCacheConfiguration());

        public virtual IFragmentCacheConfiguration BuildFragmentCacheConfiguration() => new DefaultFragmentCacheConfiguration();

        protected virtual string FragmentJavaName(Type aFragmentType) => aFragmentType.FullName;

        protected virtual IEnumerable<Fragment> GetCurrentCacheableFragments() =>
            SupportFragmentManager.Fragments.Where(f => f.GetType().IsFragmentCacheable(GetType()));

        protected string GetTagFromFragment(Fragment aFragment) =>
            aFragment is IMvxFragmentView view ? view.UniqueImmutableCacheTag ?? aFragment.Tag : aFragment?.Tag;

        /// <summary>
        /// A new fragment when none is cached or another shows; the same fragment with a new view model when
        /// the request carries other arguments; no change when the same fragment and request show already.
        /// </summary>
        protected virtual FragmentReplaceMode ShouldReplaceCurrentFragment(IMvxCachedFragmentInfo aNewFragment, IMvxCachedFragmentInfo aCurrentFragment, Bundle aReplacementBundle)
        {
            var old = aNewFragment.CachedFragment as Fragment;
            if (old == null || aCurrentFragment == null || aCurrentFragment.Tag != aNewFragment.Tag)
            {
                return FragmentReplaceMode.ReplaceFragment;
            }
            var oldRequest = old.Arguments?.GetString(MvvmCross.Droid.Support.V4.MvxFragment.ViewModelRequestBundleKey);
            var newRequest = aReplacementBundle?.GetString(MvvmCross.Droid.Support.V4.MvxFragment.ViewModelRequestBundleKey);
            return oldRequest == newRequest ? FragmentReplaceMode.NoChange : FragmentReplaceMode.ReplaceFragmentAndViewModel;
        }

        /// <summary>Shows the fragment in its container (the attribute's, else the content frame).</summary>
        public virtual bool Show(MvxViewModelRequest aRequest, Bundle aBundle, Type aFragmentType, MvxFragmentAttribute aFragmentAttribute)
        {
            var tag = aFragmentType.FullName;
            var id = aFragmentAttribute?.FragmentContentId is int c && c != 0 ? c : Android.Resource.Id.Content;
            FragmentCacheConfiguration.RegisterFragmentToCache(tag, aFragmentType, aRequest.ViewModelType, aFragmentAttribute?.AddToBackStack ?? false);
            FragmentCacheConfiguration.TryGetValue(tag, out var info);
            var current = SupportFragmentManager.FindFragmentById(id);
            IMvxCachedFragmentInfo currentInfo = null;
            if (current != null)
            {
                FragmentCacheConfiguration.TryGetValue(current.Tag, out currentInfo);
            }
            var mode = ShouldReplaceCurrentFragment(info, currentInfo, aBundle);
            if (mode == FragmentReplaceMode.NoChange)
            {
                return true;
            }
            var transaction = SupportFragmentManager.BeginTransaction();
            OnBeforeFragmentChanging(info, transaction);
            info.ContentId = id;
            info.CachedFragment = Fragment.Instantiate(this, FragmentJavaName(aFragmentType), aBundle) as IMvxFragmentView;
            OnFragmentCreated(info, transaction);
            transaction.Replace(id, (Fragment)info.CachedFragment, info.Tag);
            if (info.AddToBackStack && current != null)
            {
                transaction.AddToBackStack(info.Tag);
            }
            OnFragmentChanging(info, transaction);
            transaction.Commit();
            SupportFragmentManager.ExecutePendingTransactions();
            OnFragmentChanged(info);
            return true;
        }

        /// <summary>Closes the fragment showing the view model: pops it, or removes it.</summary>
        public virtual bool Close(IMvxViewModel aViewModel)
        {
            var fragment = SupportFragmentManager.Fragments.FirstOrDefault(f => (f as IMvxView)?.ViewModel == aViewModel);
            if (fragment == null)
            {
                return false;
            }
            if (!SupportFragmentManager.PopBackStackImmediate(fragment.Tag, Android.Support.V4.App.FragmentManager.PopBackStackInclusive))
            {
                SupportFragmentManager.BeginTransaction().Remove(fragment).Commit();
                SupportFragmentManager.ExecutePendingTransactions();
            }
            return true;
        }

        public virtual void OnBeforeFragmentChanging(IMvxCachedFragmentInfo aFragmentInfo, FragmentTransaction aTransaction)
        {
        }

        public virtual void OnFragmentCreated(IMvxCachedFragmentInfo aFragmentInfo, FragmentTransaction aTransaction)
        {
        }

        public virtual void OnFragmentChanging(IMvxCachedFragmentInfo aFragmentInfo, FragmentTransaction aTransaction)
        {
        }

        public virtual void OnFragmentChanged(IMvxCachedFragmentInfo aFragmentInfo)
        {
        }

        public virtual void OnFragmentPopped(IList<IMvxCachedFragmentInfo> aCurrentFragmentsInfo)
        {
        }

        private class DefaultFragmentCacheConfiguration : IFragmentCacheConfiguration
        {
            private readonly Dictionary<string, IMvxCachedFragmentInfo> iLookup = new Dictionary<string, IMvxCachedFragmentInfo>();

            public MvxCachedFragmentInfoFactory MvxCachedFragmentInfoFactory { get; } = new MvxCachedFragmentInfoFactory();
            public bool EnableOnFragmentPoppedCallback { get; set; } = true;
            public bool HasAnyFragmentsRegisteredToCache => iLookup.Count > 0;

            public bool RegisterFragmentToCache(string aTag, Type aFragmentType, Type aViewModelType, bool aAddToBackStack = false)
            {
                if (iLookup.ContainsKey(aTag))
                {
                    return false;
                }
                iLookup[aTag] = MvxCachedFragmentInfoFactory.CreateFragmentInfo(aTag, aFragmentType, aViewModelType, true, aAddToBackStack);
                return true;
            }

            public bool TryGetValue(string aTag, out IMvxCachedFragmentInfo aInfo) => iLookup.TryGetValue(aTag ?? "", out aInfo);

            public void RestoreCacheConfiguration(Bundle aSavedInstanceState, MvvmCross.Platform.Platform.IMvxJsonConverter aSerializer)
            {
            }

            public void SaveFragmentCacheConfigurationState(Bundle aOutState, MvvmCross.Platform.Platform.IMvxJsonConverter aSerializer)
            {
            }
        }
    }

    public static class MvxAppCompatSetupHelper
    {
        /// <summary>The AppCompat widgets bind through their base classes' bindings; nothing more to add.</summary>
        public static void FillTargetFactories(MvvmCross.Binding.Bindings.Target.Construction.IMvxTargetBindingFactoryRegistry aRegistry)
        {
        }
    }
}

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>
    /// A fragment showing a view model: the view model is the one set on it, the cached one, or loaded
    /// from the request in its arguments; its binding context's data context follows it.
    /// </summary>
    public class MvxFragment : Fragment, IMvxFragmentView, IMvxLayoutInflaterHolder
    {
        public const string ViewModelRequestBundleKey = "__mvxViewModelRequest";

        public MvxFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public string UniqueImmutableCacheTag => Tag;
        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        public View BindingInflate(int aResourceId, ViewGroup aViewGroup) => ((IMvxAndroidBindingContext)BindingContext).BindingInflate(aResourceId, aViewGroup);

        public override void OnCreate(Bundle aSavedInstanceState)
        {
            base.OnCreate(aSavedInstanceState);
            if (ViewModel == null)
            {
                var cache = Mvx.TryResolve<IMvxMultipleViewModelCache>(out var c) ? c : null;
                var request = Arguments?.GetString(ViewModelRequestBundleKey) is string text
                    ? Mvx.Resolve<IMvxNavigationSerializer>().Serializer.DeserializeObject<MvxViewModelRequest>(text)
                    : null;
                ViewModel = request == null ? null : cache?.GetAndClear(request.ViewModelType, Tag) ?? Mvx.Resolve<IMvxViewModelLoader>().LoadViewModel(request, null);
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }
    }

    /// <summary>A dialog fragment showing a view model, with its binding context.</summary>
    public class MvxDialogFragment : DialogFragment, IMvxFragmentView, IMvxLayoutInflaterHolder
    {
        public MvxDialogFragment()
        {
            BindingContext = new MvxAndroidBindingContext(null, this);
        }

        public IMvxBindingContext BindingContext { get; set; }
        public string UniqueImmutableCacheTag => Tag;
        public LayoutInflater LayoutInflater => Activity?.LayoutInflater;

        public IMvxViewModel ViewModel
        {
            get => BindingContext.DataContext as IMvxViewModel;
            set => BindingContext.DataContext = value;
        }

        /// <summary>The binding context inflates through the fragment's activity, once it has one.</summary>
        public void EnsureBindingContextIsSet()
        {
            if (!(BindingContext is IMvxAndroidBindingContext))
            {
                BindingContext = new MvxAndroidBindingContext(Activity, this, ViewModel);
            }
        }

        public View BindingInflate(int aResourceId, ViewGroup aViewGroup) => ((IMvxAndroidBindingContext)BindingContext).BindingInflate(aResourceId, aViewGroup);

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            BindingContext.ClearAllBindings();
        }
    }

    /// <summary>A tab's fragment: its title, tag, fragment type and view model.</summary>
    public class MvxViewPagerFragmentInfo
    {
        public MvxViewPagerFragmentInfo(string aTitle, string aTag, Type aFragmentType, IMvxViewModel aViewModel, object aParameterValuesObject = null)
        {
            Title = aTitle;
            Tag = aTag;
            FragmentType = aFragmentType;
            ViewModel = aViewModel;
            ViewModelType = aViewModel?.GetType();
            ParameterValuesObject = aParameterValuesObject;
        }

        public string Title { get; }
        public string Tag { get; }
        public Type FragmentType { get; }
        public IMvxViewModel ViewModel { get; }
        public Type ViewModelType { get; }
        public object ParameterValuesObject { get; }
    }

    /// <summary>
    /// Pages of fragments, one per MvxViewPagerFragmentInfo, each shown under its info's tag: the fragment
    /// already made under that tag, with its children, or else the one GetItem makes.
    /// </summary>
    public class MvxCachingFragmentStatePagerAdapter : FragmentStatePagerAdapter
    {
        private readonly Context iContext;
        private readonly Android.Support.V4.App.FragmentManager iFragmentManager;

        public MvxCachingFragmentStatePagerAdapter(Context aContext, Android.Support.V4.App.FragmentManager aFragmentManager, List<MvxViewPagerFragmentInfo> aFragmentsInfo)
            : base(aFragmentManager)
        {
            iContext = aContext;
            iFragmentManager = aFragmentManager;
            FragmentsInfo = aFragmentsInfo;
        }

        public IEnumerable<MvxViewPagerFragmentInfo> FragmentsInfo { get; }
        public override int Count => FragmentsInfo.Count();
        public override Java.Lang.ICharSequence GetPageTitleFormatted(int aPosition) => new Java.Lang.String(FragmentsInfo.ElementAt(aPosition).Title);
        public override Fragment GetItem(int aPosition) => GetItem(aPosition, null);

        public override Java.Lang.Object InstantiateItem(ViewGroup aContainer, int aPosition)
        {
            var tag = FragmentsInfo.ElementAt(aPosition).Tag;
            var fragment = iFragmentManager.FindFragmentByTag(tag) ?? GetItem(aPosition, null);
            iFragmentManager.BeginTransaction().Replace(aContainer.Id, fragment, tag).CommitNow();
            return fragment;
        }

        public virtual Fragment GetItem(int aPosition, Fragment.SavedState aFragmentSavedState = null)
        {
            var info = FragmentsInfo.ElementAt(aPosition);
            var fragment = Fragment.Instantiate(iContext, info.FragmentType.FullName);
            if (fragment is MvxFragment mvx)
            {
                mvx.ViewModel = info.ViewModel;
            }
            return fragment;
        }
    }
}
