/*
 * Loads a tab view's tabs and reveals them as each becomes ready. LoadTabs swaps in a fresh tab
 * set from the view, marks the view as loading and merges every tab's loaded signal into one
 * subscription. Each tab that reports loaded is inserted into the shared visible list at its
 * creation-order position, if the view wants it shown. Once every tab has reported, loading is
 * cleared and the view is told loading completed. Previous tabs are disposed only after the new
 * set is wired up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Platform.Core;
using CyreTro.Os.App;

namespace Kazoo.Core.Controllers
{
    internal class TabsController : IDisposable
    {
        private readonly List<ITabViewModel> iTabs;
        private readonly List<ITabViewModel> iLoadedTabs;
        private readonly List<ITabViewModel> iVisibleTabs;
        private readonly DisposeHandler iDisposeHandler;
        private readonly ITabsView iTabsView;
        private IDisposable iSubscriptionIndividualTabLoaded;

        public TabsController(ITabsView aTabsView)
        {
            iTabs = new List<ITabViewModel>();
            iLoadedTabs = new List<ITabViewModel>();
            iVisibleTabs = new List<ITabViewModel>();
            iDisposeHandler = new DisposeHandler();
            iTabsView = aTabsView;
        }

        public void LoadTabs()
        {
            using (iDisposeHandler.Lock())
            {
                // Copied before clearing, so the previous tabs can still be disposed once the
                // replacements are in place.
                var originalTabs = iTabs.ToArray();

                iTabs.Clear();
                iLoadedTabs.Clear();

                iVisibleTabs.Clear();

                iTabsView.Loading = true;
                // The view holds this same list instance; later inserts change it in place, and it
                // is assigned again so the view sees each change.
                iTabsView.Tabs = iVisibleTabs;

                iTabs.AddRange(iTabsView.CreateTabs());

                // Drops the previous subscription so signals from old tabs can no longer reach
                // OnTabLoaded or count toward the new set.
                if (iSubscriptionIndividualTabLoaded != null)
                    iSubscriptionIndividualTabLoaded.Dispose();

                // Pairs each tab with its loaded flag, passes only true values and emits each tab
                // at most once per load. This keeps iLoadedTabs free of duplicates, even if a
                // tab's flag goes false and then true again.
                iSubscriptionIndividualTabLoaded = iTabs.Select(t => t.TabLoaded.DistinctUntilChanged().Select(b => Tuple.Create(t, b)))
                .Merge()
                .Where(t => t.Item2)
                .Select(t => t.Item1)
                .Distinct()
                .Subscribe(OnTabLoaded);

                foreach (var tab in originalTabs)
                    tab.DisposeIfDisposable();
            }
        }

        private void OnTabLoaded(ITabViewModel aTab)
        {
            if (iTabsView.ShouldShowLoadedTab(aTab))
            {
                AddToVisiblePreservingOrder(aTab);
                iTabsView.Tabs = iVisibleTabs;
            }

            iLoadedTabs.Add(aTab);

            // With three tabs, the third distinct tab to report triggers completion. With zero
            // tabs nothing ever reports, so completion is not signalled from here.
            if (iLoadedTabs.Count() == iTabs.Count())
            {
                OnTabsLoaded();
            }
        }

        /// <summary>
        /// With iTabs [A, B, C] and visible [C], adding B counts only visible tabs ahead of it (A
        /// is not visible), so B is inserted at 0, giving [B, C].
        /// </summary>
        private void AddToVisiblePreservingOrder(ITabViewModel aTab)
        {
            Do.Assert(iTabs.Contains(aTab));

            var insertionIndex = 0;
            foreach (var tab in iTabs)
            {
                if (aTab.Equals(tab))
                    break;

                if (iVisibleTabs.Contains(tab))
                    insertionIndex++;
            }

            iVisibleTabs.Insert(insertionIndex, aTab);
        }

        private void OnTabsLoaded()
        {
            iTabsView.Loading = false;
            iTabsView.LoadCompleted();
        }

        public void Dispose()
        {
            iDisposeHandler.Dispose();

            if (iSubscriptionIndividualTabLoaded != null)
            {
                iSubscriptionIndividualTabLoaded.Dispose();
                iSubscriptionIndividualTabLoaded = null;
            }

            iVisibleTabs.Clear();
            iLoadedTabs.Clear();

            // Tabs are disposed only after the subscription is gone, so a disposed tab cannot feed
            // OnTabLoaded.
            foreach (var tab in iTabs)
                tab.DisposeIfDisposable();
            iTabs.Clear();
        }
    }
}
