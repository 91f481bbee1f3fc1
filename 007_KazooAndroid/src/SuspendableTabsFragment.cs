/*
 * Fragment counterpart of the tabs activity, using the child fragment manager. It builds a fresh
 * TabsView in each OnCreateView and destroys it in OnDestroyView. The saved selection arrives
 * through OnLoadInstanceState, which the base calls from OnCreate and from base.OnCreateView, so
 * iSelectedTab already holds the restored id when the TabsView is built. iSelectedTab outlives
 * OnDestroyView, so a recreated view reopens on the last selected tab.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;
using Android.Support.V7.Widget;
using Kazoo.Core.ViewModels.Types;
using KazooAndroid.Controls;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Platform.Platform;

namespace KazooAndroid
{
    public class SuspendableTabsFragment : SuspendableFragment, ITabsViewHost
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // This runs OnLoadInstanceState when a bundle exists and fills iSelectedTab before the
            // fallback below. The base's returned view is discarded in favour of the tabs view.
            base.OnCreateView(inflater, container, savedInstanceState);

            // The first tab the view model marks as selected is used only when neither restored
            // state nor an earlier Select supplied an id.
            if (string.IsNullOrEmpty(iSelectedTab) && TabbedViewModel != null)
            {
                if (TabbedViewModel.Tabs.Any(t => t.TabSelected))
                {
                    iSelectedTab = TabbedViewModel.Tabs.First(t => t.TabSelected).Parameters.Id;
                }
            }

            // Note that we create the tabs view once we've tried to read the selected parameter.  
            // This is because we cannot set the selected tab after the tabs view has been created.
            iTabsView = new TabsView(Activity, ChildFragmentManager, this);
            if (!string.IsNullOrEmpty(iSelectedTab))
            {
                iTabsView.SelectedTab = iSelectedTab;
            }
            return iTabsView.CreateView();
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The tabs view is torn down after the base destroys the view; the next OnCreateView
            // builds a new one.
            iTabsView.DestroyView();
        }

        protected override void OnLoadInstanceState(Bundle aState)
        {
            base.OnLoadInstanceState(aState);

            if (aState != null && aState.ContainsKey(kSelectedTabStateId))
            {
                iSelectedTab = aState.GetString(kSelectedTabStateId);
                // On the call from OnCreate no view exists yet, so only the field is set and the
                // view picks it up when built.
                if (iTabsView != null)
                {
                    iTabsView.SelectedTab = iSelectedTab;
                }
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            // Important - we need to record the selected tab, different to that reported at initialisation, if the tabs have been updated
            // by the lower level tabs view host
            if (iTabsView != null && !string.IsNullOrEmpty(iTabsView.SelectedTab))
            {
                // The view may have changed the selection itself, so its non-empty value replaces
                // the field.
                iSelectedTab = iTabsView.SelectedTab;
            }

            if (!string.IsNullOrEmpty(iSelectedTab))
            {
                outState.PutString(kSelectedTabStateId, iSelectedTab);
            }

            base.OnSaveInstanceState(outState);
        }

        public void Select(string aTab)
        {
            // The id is recorded even with no view, so the next OnCreateView selects it.
            iSelectedTab = aTab;
            if (iTabsView != null)
            {
                iTabsView.Select(aTab);
            }
        }

        public void Remove(ITabViewModel aViewModel)
        {
            if (iTabsView != null)
            {
                iTabsView.Remove(aViewModel);
            }
        }

        public SuspendableFragment SelectedFragment
        {
            get
            {
                if (iTabsView != null)
                {
                    return iTabsView.SelectedFragment;
                }
                return null;
            }
        }

        private ITabbedViewModel TabbedViewModel
        {
            get
            {
                return this.ViewModel as ITabbedViewModel;
            }
        }

        private static string kSelectedTabStateId = "__selectedtab__";

        private TabsView iTabsView;
        private string iSelectedTab;
    }
}
