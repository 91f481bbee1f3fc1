// Stand-in for MvvmCross 5's Android presenter side (MvvmCross.Droid.Shared.Attributes, .Caching,
// .Presenter; MvvmCross.Droid.Views): the fragment attribute, the fragment cache and its infos, the
// view model cache, and the presenter that shows a view model as an activity or as a fragment in its
// host activity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Droid.Shared.Attributes
{
    /// <summary>Marks a fragment: the view model of the activity that hosts it, its container, and its back stack use.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MvxFragmentAttribute : Attribute
    {
        public MvxFragmentAttribute(Type aParentActivityViewModelType, int aFragmentContentId = Android.Resource.Id.Content, bool addToBackStack = false, int tabLayoutId = 0)
        {
            ParentActivityViewModelType = aParentActivityViewModelType;
            FragmentContentId = aFragmentContentId;
            AddToBackStack = addToBackStack;
            TabLayoutId = tabLayoutId;
        }

        public Type ParentActivityViewModelType { get; }
        public int FragmentContentId { get; }
        public bool AddToBackStack { get; }
        public int TabLayoutId { get; }
        public Type ViewModelType { get; set; }
        public string Tag { get; set; }
        public bool IsCacheableFragment { get; set; } = true;
    }

    public static class MvxFragmentAttributeExtensionMethods
    {
        /// <summary>Whether the fragment is cacheable in an activity showing its host view model.</summary>
        public static bool IsFragmentCacheable(this Type aFragmentType, Type aActivityType)
        {
            var attributes = aFragmentType.GetCustomAttributes<MvxFragmentAttribute>().ToList();
            var finder = Mvx.TryResolve<IMvxViewsContainer>(out var f) ? f : null;
            return attributes.Any(a => a.IsCacheableFragment && (finder == null || finder.GetViewType(a.ParentActivityViewModelType) == aActivityType));
        }
    }
}

namespace MvvmCross.Droid.Shared.Caching
{
    /// <summary>A fragment the host activity caches by tag, with where it shows.</summary>
    public interface IMvxCachedFragmentInfo
    {
        string Tag { get; }
        Type FragmentType { get; }
        Type ViewModelType { get; }
        IMvxFragmentView CachedFragment { get; set; }
        int ContentId { get; set; }
        bool AddToBackStack { get; set; }
    }

    public class MvxCachedFragmentInfo : IMvxCachedFragmentInfo
    {
        public MvxCachedFragmentInfo(string aTag, Type aFragmentType, Type aViewModelType, bool aAddToBackStack)
        {
            Tag = aTag;
            FragmentType = aFragmentType;
            ViewModelType = aViewModelType;
            AddToBackStack = aAddToBackStack;
        }

        public string Tag { get; }
        public Type FragmentType { get; }
        public Type ViewModelType { get; }
        public IMvxFragmentView CachedFragment { get; set; }
        public int ContentId { get; set; }
        public bool AddToBackStack { get; set; }
    }

    /// <summary>A cached fragment info as saved state keeps it.</summary>
    public class SerializableMvxCachedFragmentInfo
    {
        public string Tag { get; set; }
        public Type FragmentType { get; set; }
        public Type ViewModelType { get; set; }
        public int ContentId { get; set; }
        public bool AddToBackStack { get; set; }
    }

    public class MvxCachedFragmentInfoFactory
    {
        /// <summary>
        /// aCacheFragment is ignored in this stub and the info keeps no cache flag, unlike
        /// MvvmCross, whose cached fragment info stores whether the fragment is cached.
        /// </summary>
        public virtual IMvxCachedFragmentInfo CreateFragmentInfo(string aTag, Type aFragmentType, Type aViewModelType, bool aCacheFragment, bool aAddToBackstack = false) =>
            new MvxCachedFragmentInfo(aTag, aFragmentType, aViewModelType, aAddToBackstack);

        public virtual SerializableMvxCachedFragmentInfo GetSerializableFragmentInfo(IMvxCachedFragmentInfo aInfo) =>
            new SerializableMvxCachedFragmentInfo { Tag = aInfo.Tag, FragmentType = aInfo.FragmentType, ViewModelType = aInfo.ViewModelType, ContentId = aInfo.ContentId, AddToBackStack = aInfo.AddToBackStack };

        public virtual IMvxCachedFragmentInfo ConvertSerializableFragmentInfo(SerializableMvxCachedFragmentInfo aInfo) =>
            new MvxCachedFragmentInfo(aInfo.Tag, aInfo.FragmentType, aInfo.ViewModelType, aInfo.AddToBackStack) { ContentId = aInfo.ContentId };
    }

    /// <summary>The host activity's cache of fragment infos by tag.</summary>
    public interface IFragmentCacheConfiguration
    {
        MvxCachedFragmentInfoFactory MvxCachedFragmentInfoFactory { get; }
        bool EnableOnFragmentPoppedCallback { get; set; }
        bool HasAnyFragmentsRegisteredToCache { get; }
        bool RegisterFragmentToCache(string aTag, Type aFragmentType, Type aViewModelType, bool aAddToBackStack = false);
        bool TryGetValue(string aRegisteredFragmentTag, out IMvxCachedFragmentInfo aCachedFragmentInfo);
        void RestoreCacheConfiguration(Bundle aSavedInstanceState, IMvxJsonConverter aSerializer);
        void SaveFragmentCacheConfigurationState(Bundle aOutState, IMvxJsonConverter aSerializer);
    }

    /// <summary>View models kept by type and tag while their fragments are re-created.</summary>
    public interface IMvxMultipleViewModelCache
    {
        void Cache(IMvxViewModel aViewModel, string aViewModelTag = "singleInstanceCache");
        IMvxViewModel GetAndClear(Type aViewModelType, string aViewModelTag = "singleInstanceCache");
    }

    public class MvxMultipleViewModelCache : IMvxMultipleViewModelCache
    {
        private readonly Dictionary<(Type, string), IMvxViewModel> iCache = new Dictionary<(Type, string), IMvxViewModel>();

        public void Cache(IMvxViewModel aViewModel, string aViewModelTag = "singleInstanceCache")
        {
            lock (iCache)
            {
                iCache[(aViewModel.GetType(), aViewModelTag)] = aViewModel;
            }
        }

        public IMvxViewModel GetAndClear(Type aViewModelType, string aViewModelTag = "singleInstanceCache")
        {
            lock (iCache)
            {
                if (aViewModelType == null || !iCache.TryGetValue((aViewModelType, aViewModelTag), out var viewModel))
                {
                    return null;
                }
                iCache.Remove((aViewModelType, aViewModelTag));
                return viewModel;
            }
        }
    }
}

namespace MvvmCross.Droid.Views
{
    /// <summary>Shows and closes view models on Android.</summary>
    public interface IMvxAndroidViewPresenter
    {
        void Show(MvxViewModelRequest aRequest);
        void Close(IMvxViewModel aViewModel);
    }
}

namespace MvvmCross.Droid.Shared.Presenter
{
    /// <summary>Which fragment shows which view model, from the MvxFragment attributes of the view assemblies' fragments.</summary>
    public class FragmentHostRegistrationSettings
    {
        private readonly IEnumerable<Assembly> iAssemblies;
        private Dictionary<Type, Type> iFragments;

        public FragmentHostRegistrationSettings(IEnumerable<Assembly> aAssemblies)
        {
            iAssemblies = aAssemblies;
        }

        private Dictionary<Type, Type> Fragments
        {
            get
            {
                if (iFragments == null)
                {
                    var finder = Mvx.Resolve<IMvxViewsContainer>();
                    iFragments = new Dictionary<Type, Type>();
                    foreach (var type in iAssemblies.Distinct().SelectMany(a => a.GetExportedTypes()).Where(t => t.GetCustomAttributes<MvxFragmentAttribute>().Any()))
                    {
                        var viewModel = type.GetCustomAttributes<MvxFragmentAttribute>().Select(a => a.ViewModelType).FirstOrDefault(v => v != null)
                            ?? MvxViewsContainer.ViewModelTypeOf(type);
                        if (viewModel != null)
                        {
                            iFragments[viewModel] = type;
                        }
                    }
                }
                return iFragments;
            }
        }

        public bool IsTypeRegisteredAsFragment(Type aViewModelType) => Fragments.ContainsKey(aViewModelType);
        public Type GetFragmentTypeAssociatedWith(Type aViewModelType) => Fragments.TryGetValue(aViewModelType, out var type) ? type : null;

        public MvxFragmentAttribute GetAttributeFor(Type aViewModelType, Type aHostViewModelType) =>
            GetFragmentTypeAssociatedWith(aViewModelType)?.GetCustomAttributes<MvxFragmentAttribute>()
                .FirstOrDefault(a => aHostViewModelType == null || a.ParentActivityViewModelType == aHostViewModelType);
    }

    /// <summary>
    /// Shows a view model as the fragment registered for it, in the top activity when that hosts it (else
    /// in a new host activity), or else as an activity started with the request in its intent.
    /// </summary>
    public class MvxFragmentsPresenter : IMvxAndroidViewPresenter
    {
        private readonly FragmentHostRegistrationSettings iSettings;

        public MvxFragmentsPresenter(IEnumerable<Assembly> aAndroidViewAssemblies)
        {
            iSettings = new FragmentHostRegistrationSettings(aAndroidViewAssemblies);
        }

        protected Activity TopActivity => Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity;

        public void Show(MvxViewModelRequest aRequest)
        {
            if (iSettings.IsTypeRegisteredAsFragment(aRequest.ViewModelType))
            {
                ShowFragment(aRequest);
            }
            else
            {
                ShowActivity(aRequest);
            }
        }

        public void Close(IMvxViewModel aViewModel)
        {
            if (iSettings.IsTypeRegisteredAsFragment(aViewModel.GetType()))
            {
                CloseFragment(aViewModel);
            }
            else
            {
                CloseActivity(aViewModel);
            }
        }

        protected virtual void ShowActivity(MvxViewModelRequest aRequest, MvxViewModelRequest aFragmentRequest = null)
        {
            var viewType = Mvx.Resolve<IMvxViewsContainer>().GetViewType(aRequest.ViewModelType)
                ?? throw new InvalidOperationException("No view for " + aRequest.ViewModelType.Name);
            var intent = new Intent(TopActivity ?? Application.Context, viewType);
            intent.PutExtra(MvxAppCompatActivity.ExtrasKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(aRequest));
            var activity = Activity.Start(TopActivity ?? Application.Context, intent);
            if (aFragmentRequest != null)
            {
                Show(aFragmentRequest);
            }
        }

        protected virtual void ShowFragment(MvxViewModelRequest aRequest)
        {
            var fragmentType = iSettings.GetFragmentTypeAssociatedWith(aRequest.ViewModelType);
            var host = TopActivity as IMvxFragmentHost;
            var hostViewModel = (host as IMvxView)?.ViewModel?.GetType();
            var attribute = iSettings.GetAttributeFor(aRequest.ViewModelType, hostViewModel);
            if (host == null || attribute == null)
            {
                var parent = iSettings.GetAttributeFor(aRequest.ViewModelType, null).ParentActivityViewModelType;
                ShowActivity(new MvxViewModelRequest { ViewModelType = parent, ParameterValues = new Dictionary<string, string>() }, aRequest);
                return;
            }
            var bundle = new Bundle();
            bundle.PutString(MvxFragment.ViewModelRequestBundleKey, Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(aRequest));
            host.Show(aRequest, bundle, fragmentType, attribute);
        }

        /// <summary>
        /// This stub finishes the last running activity whose view model is the one given.
        /// MvvmCross checks only the top activity, and does nothing but log a warning when that
        /// activity's view model is a different one.
        /// </summary>
        protected virtual void CloseActivity(IMvxViewModel aViewModel) =>
            Activity.Running.LastOrDefault(a => (a as IMvxView)?.ViewModel == aViewModel)?.Finish();

        protected virtual void CloseFragment(IMvxViewModel aViewModel) => (TopActivity as IMvxFragmentHost)?.Close(aViewModel);
    }
}
