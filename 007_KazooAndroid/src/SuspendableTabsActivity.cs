/*
 * Activity hosting a TabsView over the support fragment manager, tracking the selected tab by id
 * across recreation. On creation the selection comes from the saved bundle, otherwise from the
 * first tab the ITabbedViewModel marks as selected. It is handed to the view before the view's
 * content is built. On save, the view's current selection replaces the stored one. Select and
 * Remove forward to the view and do nothing while it is absent, though Select still records the
 * id.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Kazoo.Core.ViewModels.Types;
using KazooAndroid.Controls;
using System.Collections.Generic;
using System.Linq;

namespace KazooAndroid
{
    public class SuspendableTabsActivity : SuspendableChildFragmentActivity, ITabsViewHost
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            iTabsView = new TabsView(this, SupportFragmentManager, this);


            // Example: a bundle holding "__selectedtab__" = "albums" gives "albums"; no bundle
            // gives null, and the fallback below runs.
            iSelectedTab = (bundle != null && bundle.ContainsKey(kSelectedTabStateId)) ? bundle.GetString(kSelectedTabStateId) : null;

            // If there was no saved state, we'll try and select the first 'selected' tab
            if (string.IsNullOrEmpty(iSelectedTab) && TabbedViewModel != null)
            {
                if (TabbedViewModel.Tabs.Any(t => t.TabSelected))
                {
                    iSelectedTab = TabbedViewModel.Tabs.First(t => t.TabSelected).Parameters.Id;
                }
            }

            if (!string.IsNullOrEmpty(iSelectedTab))
            {
                // The selection must be set before CreateView below builds the content.
                iTabsView.SelectedTab = iSelectedTab;
            }

            SetContentView(iTabsView.CreateView());
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Important - we need to record the selected tab, different to that reported at initialisation, if the tabs have been updated
            // by the lower level tabs view host
            if (iTabsView != null && !string.IsNullOrEmpty(iTabsView.SelectedTab))
            {
                // The view may have changed the selection itself, so its non-empty value wins over
                // the field.
                iSelectedTab = iTabsView.SelectedTab;
            }

            if (!string.IsNullOrEmpty(iSelectedTab))
            {
                outState.PutString(kSelectedTabStateId, iSelectedTab);
            }

            base.OnSaveInstanceState(outState);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The tabs view is torn down only after the base has run its own destroy.
            iTabsView.DestroyView();
        }

        public void Select(string aTab)
        {
            // The id is kept even with no view, so it can still be saved.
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
                if(iTabsView != null)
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

        /// <summary>
        /// The same key string as SuspendableTabsFragment uses.
        /// </summary>
        private static string kSelectedTabStateId = "__selectedtab__";

        private TabsView iTabsView;
        string iSelectedTab;
    }
}
