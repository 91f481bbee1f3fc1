/*
 * A ViewPager adapter that builds each tab fragment from its Java class name and hands it the
 * serialized view model request. It also registers every fragment it creates in the presenter's
 * fragment cache under the tab's tag. DestroyFragment later uses that same tag to find the live
 * fragment and remove it from the presenter's cache.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Shared.Caching;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using MvvmCross.Platform.Droid.Platform;
using Kazoo.Core.ViewModels.Types;
using System.Linq;

namespace KazooAndroid.Controls
{
    public class TabbedFragmentPagerAdapter : MvxCachingFragmentStatePagerAdapter
    {
        private Context iContext;
        private readonly FragmentManager iFragmentManager;
        private readonly FragmentPresenter iPresenter;

        public TabbedFragmentPagerAdapter(Context aContext, FragmentManager aFragmentManager, IEnumerable<TabFragmentInfo> aFragments, FragmentPresenter aPresenter)
            : base(aContext, aFragmentManager, aFragments.Cast<MvxViewPagerFragmentInfo>().ToList())
        {
            iFragmentManager = aFragmentManager;
            iContext = aContext;
            iPresenter = aPresenter;
        }

        public void DestroyFragment(MvxViewPagerFragmentInfo aFragment)
        {
            // The null-conditional skips empty slots in the manager's fragment list.
            // SingleOrDefault throws if two live fragments share the tag.
            var current = iFragmentManager.Fragments.SingleOrDefault(f => f?.Tag == aFragment.Tag);
            if (current != null)
            {
                string tag = current.Tag;
                iPresenter.RemoveFromCache(tag);
            }
        }

        /// <summary>
        /// Fragment.Instantiate needs the Java class name: a type named Foo maps to kJavaNamespace
        /// followed by ".Foo". The fragment types must therefore be exposed under that namespace.
        /// </summary>
        protected static string FragmentJavaName(Type fragmentType)
        {
            return  $"{KazooAndroid.kJavaNamespace}.{fragmentType.Name}";
        }

        public override Fragment GetItem(int position, Fragment.SavedState fragmentSavedState = null)
        {
            var fragmentInfo = FragmentsInfo.ElementAt(position);
            var tabFragmentInfo = fragmentInfo as TabFragmentInfo;
            var bundle = new Bundle();
            // The request is stored in the fragment's arguments under this key, so the fragment
            // can rebuild its navigation request from them.
            if (tabFragmentInfo?.ViewModelRequest != null)
            {
                bundle.PutString("__mvxViewModelRequest",
                    Mvx.Resolve<IMvxNavigationSerializer>().Serializer.SerializeObject(tabFragmentInfo.ViewModelRequest));
            }
            var fragment = Fragment.Instantiate(iContext, FragmentJavaName(fragmentInfo.FragmentType), bundle);

            iPresenter.FragmentCacheConfiguration.RegisterFragmentToCache(fragmentInfo.Tag, fragmentInfo.FragmentType, fragmentInfo.ViewModelType, false);
            // The result of the lookup is not checked, because the entry was registered one line
            // earlier under the same tag.
            iPresenter.FragmentCacheConfiguration.TryGetValue(fragmentInfo.Tag, out IMvxCachedFragmentInfo cachedFragmentInfo);
            cachedFragmentInfo.CachedFragment = fragment as IMvxFragmentView;

            MvxFragment mvxFragment = fragment as MvxFragment;
            // A fragment that is not an MvxFragment is still cached, but it gets no view model
            // assigned.
            if (mvxFragment == null)
                return fragment;

            Type topActivityType = Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.GetType();
            bool isFragmentCacheable = mvxFragment.GetType().IsFragmentCacheable(topActivityType);
            // A cacheable fragment that is being restored from saved state keeps the view model it
            // already has. In every other case the tab's view model is assigned below.
            if (isFragmentCacheable && fragmentSavedState != null)
                return fragment;

            mvxFragment.ViewModel = fragmentInfo.ViewModel;
            return fragment;
        }
    }
}
