/*
 * Hosts the tabs of a tabbed view model in a ViewPager with a TabLayout, keeping the pager, the
 * view model's selection and each tab's suspended state in step. CreateView inflates the bound
 * layout, subscribes to the view model and builds the pages; LoadTabs rebuilds them whenever the
 * tab list or loading state settles; DestroyView unsubscribes and makes later callbacks do
 * nothing. Select drives the pager from code, while OnPageSelected pushes swipes back to the view
 * model on the model's watchable thread.
 */
using Android.Content;
using Android.Views;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Support.Design.Widget;
using MvvmCross.Binding.Droid.BindingContext;
using Kazoo.Core.ViewModels.Types;
using Android.Runtime;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;
using Kazoo.Core;
using MvvmCross.Droid.Views;
using MvvmCross.Core.ViewModels;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core.Helpers;
using System;


namespace KazooAndroid.Controls
{
    public class TabsView : Java.Lang.Object, ViewPager.IOnPageChangeListener
    {
        private readonly IMvxBindingContextOwner iBindingContext;
        private readonly FragmentManager iFragmentManager;
        private readonly Context iContext;
        private View iView;
        private ViewPager iViewPager;

        private PropertyChangedEventHandler iPropertyChangedHandler;
        /// <summary>
        /// One entry per tab in view-model order, so a pager position indexes straight into it.
        /// </summary>
        private List<TabFragmentInfo> iFragmentInfo;
        private TabbedFragmentPagerAdapter iPagerAdapter;
        /// <summary>
        /// Tag of the tab to show; kept even before tabs load so LoadTabs can apply it.
        /// </summary>
        private string iSelectedTab;
        /// <summary>
        /// Set by CreateView and cleared by DestroyView; LoadTabs and the scheduled selection
        /// callback do nothing while it is false.
        /// </summary>
        private bool iHasView;
        
        public TabsView(Context aContext, FragmentManager aFragmentManager, IMvxBindingContextOwner aBindingContext)
        {
            iBindingContext = aBindingContext;
            iFragmentManager = aFragmentManager;
            iContext = aContext;
            
        }

        public View CreateView()
        {
            iHasView = true;
            iView = iBindingContext.BindingInflate(Resource.Layout.view_tabs, null);
            
            iViewPager = iView.FindViewById<ViewPager>(Resource.Id.viewpager);
            CreatePropertyChangedHandler();
            return iView;
        }

        public void Remove(ITabViewModel aViewModel)
        {
            // Does nothing before the first LoadTabs, when there is no adapter; SingleOrDefault
            // throws if two entries share the view model.
            var fragmentInfo = iPagerAdapter?.FragmentsInfo.SingleOrDefault(f => f.ViewModel == aViewModel);
            if (fragmentInfo != null)
            {
                iPagerAdapter.DestroyFragment(fragmentInfo);
            }
        }

        public void DestroyView()
        {
            iHasView = false;
            DestroyPropertyChangedHandler();
        }

        private ITabbedViewModel TabbedViewModel
        {
            // Null when the bound data context is not a tabbed view model.
            get { return ((IMvxDataConsumer)iBindingContext.BindingContext).DataContext as ITabbedViewModel; }
        }

        private FragmentPresenter Presenter
        {
            get {  return (FragmentPresenter)Mvx.Resolve<IMvxAndroidViewPresenter>(); }
        }

        public string SelectedTab
        {
            get { return iSelectedTab; }
            set { Select(value); }
        }

        /// <summary>
        /// Selecting B among tabs A, B and C moves the pager to 1, resumes B's view model if
        /// suspended and suspends those of A and C; an unknown tag moves nothing but suspends every
        /// suspendable tab.
        /// </summary>
        public void Select(string aTab)
        {
            iSelectedTab = aTab;

            if (iFragmentInfo != null)
            {
                var selectedIndex = iFragmentInfo.FindIndex(i => i.Tag == iSelectedTab);
                if (selectedIndex != -1 && iViewPager.CurrentItem != selectedIndex)
                {
                    iViewPager.SetCurrentItem(selectedIndex, true);
                }

                foreach (var fragment in iFragmentInfo)
                {
                    var suspendable = fragment.ViewModel as ISuspendableViewModel;
                    if (suspendable != null)
                    {
                        if (fragment.Tag == iSelectedTab)
                        {
                            if (suspendable.IsSuspended)
                            {
                                suspendable.Resume();
                            }
                        }
                        else
                        {
                            if (!suspendable.IsSuspended)
                            {
                                suspendable.Suspend();
                            }
                        }
                    }
                }
            }
        }

        private void DestroyPropertyChangedHandler()
        {
            // The flag records whether this object is subscribed, so DestroyView before CreateView
            // removes nothing.
            if (TabbedViewModel != null && propertyChangedAttached)
            {
                TabbedViewModel.PropertyChanged -= OnViewModelPropertyChanged;
                propertyChangedAttached = false;
            }
        }

        private bool propertyChangedAttached;

        private void CreatePropertyChangedHandler()
        {
            // Unsubscribing first means calling CreateView again leaves one subscription, not two.
            DestroyPropertyChangedHandler();
            TabbedViewModel.PropertyChanged += OnViewModelPropertyChanged;
            propertyChangedAttached = true;
            LoadTabs();


        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "Tabs":
                case "Loading":
                {
                    // Tabs are rebuilt only once loading has finished, so a Tabs change during
                    // loading waits for Loading to turn false.
                    if (TabbedViewModel?.Loading == false)
                    {
                        LoadTabs();
                    }
                } break;
            }
        }

        private void LoadTabs()
        {
            if (!iHasView)
            {
                return;
            }
            var oldAdapter = iPagerAdapter;
            iFragmentInfo = new List<TabFragmentInfo>();
            foreach (var vm in TabbedViewModel.Tabs)
            {
                var request = NavigationHelper.CreateMvxViewModelRequest(vm.GetType(),
                    vm.Parameters);
                iFragmentInfo.Add(new TabFragmentInfo(vm, Presenter.GetFragmentTypeForViewModel(vm), request));
            }
            iPagerAdapter = new TabbedFragmentPagerAdapter(iContext, iFragmentManager, iFragmentInfo, Presenter);
            iViewPager.Adapter = iPagerAdapter;
            // Keeping every page alive, for example three for three tabs, stops the pager
            // destroying off-screen tab fragments.
            iViewPager.OffscreenPageLimit = iFragmentInfo.Count();


            var tabLayout = iView.FindViewById<TabLayout>(Resource.Id.tabs);
            
            iViewPager.AddOnPageChangeListener(this);
            tabLayout.SetupWithViewPager(iViewPager);
            // Re-applies the remembered tab, which also sets the suspended state of the new view
            // models.
            if (!string.IsNullOrEmpty(iSelectedTab))
            {
                Select(iSelectedTab);
            }

            // Disposed last, after the pager has switched to the new adapter.
            oldAdapter?.Dispose();
        }

        public SuspendableFragment SelectedFragment
        {
            // Null if no fragment has the selected tab's tag or it is not a SuspendableFragment.
            get { return iFragmentManager.FindFragmentByTag(iSelectedTab) as SuspendableFragment; }
        }

        public void OnPageScrollStateChanged(int state)
        {
        }

        public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
        {
        }

        public void OnPageSelected(int position)
        {
            // Only a page change away from the known selection is reported, so the pager move made
            // by Select does not echo back, and nothing is reported while no tab has been
            // selected.
            if (iSelectedTab != null && iFragmentInfo[position].Tag != iSelectedTab)
            {
                var model = Mvx.Resolve<IModel>();
                // The view may be destroyed before this scheduled action runs, hence the check
                // inside it.
                model.WatchableThread.Schedule(() =>
                {
                    if (!iHasView)
                    {
                        // no point doing anything if our view is gone
                        return;
                    }

                    TabbedViewModel.Select(iFragmentInfo[position].ViewModel as ITabViewModel);
                });
            }
        }
    }
}
