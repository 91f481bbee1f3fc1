/*
 * Base for navigable view models that host a set of tab view models. It hands itself to a
 * TabsController, whose loading is started by LoadTabs. CreateTabs builds the subclass's tabs,
 * merges in any parameters the navigation controller already holds for each tab id, and
 * initialises them. LoadCompleted selects a tab, or defers that work to the watchable thread after
 * resume if the model is suspended. Selecting a tab marks it alone as selected and shows it as a
 * child of this model. Streaming-service tab descriptions are parsed into parameter objects, and
 * disposal releases the handler and controller once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Kazoo.Core.Controllers;

using CyreTro.Os.App;
using Kazoo.Core.Models;

namespace Kazoo.Core.ViewModels.Types
{
    public abstract class TabbedViewModelBase<TNavigationParameters> : NavigableViewModel<TNavigationParameters>, ITabsView, ITabbedViewModel where TNavigationParameters : class, INavigationParameters
    {
        protected readonly DisposeHandler iDisposeHandler;

        protected abstract IEnumerable<ITabViewModel> OnCreateTabs();

        protected TabbedViewModelBase(IModel aModel)
            : base(aModel)
        {
            iDisposeHandler = new DisposeHandler();

            iTabsController = new TabsController(this);
            iTabs = Enumerable.Empty<ITabViewModel>();
        }

        protected virtual void LoadTabs()
        {
            // Skipped once the model has been disposed.
            iDisposeHandler.WhenNotDisposed(iTabsController.LoadTabs);
        }

        public IEnumerable<ITabViewModel> CreateTabs()
        {
            var tabs = OnCreateTabs().ToList();
            foreach (var tab in tabs)
            {
                // Looks up parameters already stored under the same tab id, so their values are
                // merged in before the tab initialises.
                var parameters = iModel.NavigationController.FindParameters(tab.Parameters.Id);
                if (parameters != null)
                {
                    tab.Parameters.Merge(parameters);
                }

                tab.Initialise();
            }
            return tabs;
        }

        public virtual bool ShouldShowLoadedTab(ITabViewModel aTab)
        {
            return true;
        }

        public void LoadCompleted()
        {
            if (IsSuspended)
            {
                // Handles a case where tabs may be updated while this view model is being restored by the
                // navigation controller.
                // Attempting to show another view model while restoring will result in =  ugliness.
                iLoadCompletedOnResume = LoadCompleted;
            }
            else
            {
                iLoadCompletedOnResume = null;
                OnLoadCompleted();
                SelectFirstTab();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Runs the deferred LoadCompleted on the watchable thread rather than inside OnResume,
            // and not at all if the model is disposed by then. Because LoadCompleted checks
            // IsSuspended again, a model suspended before the callback runs defers once more.
            if (iLoadCompletedOnResume != null)
            {
                iModel.WatchableThread.Schedule(() =>
                {
                    iDisposeHandler.WhenNotDisposed(() =>
                    {
                        iLoadCompletedOnResume();
                    });
                });
            }
        }

        protected virtual void OnLoadCompleted()
        {
        }

        public void Select(ITabViewModel aTab)
        {
            // Set before showing, so a later SelectFirstTab does not override an explicit
            // selection.
            hasSelectedFirstTab = true;

            foreach (var tab in iTabs)
            {
                tab.TabSelected = tab == aTab;
            }

            ShowViewModel(aTab);
        }

        protected virtual void SelectFirstTab()
        {
            // Prefers a tab already marked selected, then falls back to the first tab. Nothing
            // happens if there are no tabs or a tab has been selected before.
            var restoredSelectedTab = Tabs.FirstOrDefault(t => t.TabSelected);

            var firstTab = restoredSelectedTab ?? Tabs.FirstOrDefault();
            if (firstTab != null && !hasSelectedFirstTab)
            {
                Select(firstTab);
            }
        }

        public IEnumerable<ITabViewModel> Tabs
        {
            get
            {
                return iTabs;
            }
            set
            {
                iTabs = value;
                RaisePropertyChanged(() => Tabs);
            }
        }

        public bool Loading
        {
            get
            {
                return iLoading;
            }
            set
            {
                iLoading = value;
                RaisePropertyChanged(() => Loading);
            }
        }

        public override void Close()
        {
            // Closes each child tab before closing this model.
            foreach (var tab in iTabs)
            {
                tab.Close();
            }

            base.Close();
        }

        protected List<TParameters> ParseTabParamsFromEndpoint<TParameters>(IEnumerable<string> aTabsFromEndpoint, Func<string, uint, TParameters> aCreateFn) where TParameters : TNavigationParameters
        {
            var tags = new TagManager();
            var parameters = new List<TParameters>();

            foreach (var inputString in aTabsFromEndpoint)
            {
                // Each entry is read as label,tagId. Entries with fewer than two fields or a
                // non-numeric id are skipped, and fields after the second are ignored. Example:
                // "Albums,42" yields a parameter with label Albums and tag 42.
                var tokens = inputString.Split(',');
                if (tokens.Length > 1)
                {
                    var label = tokens[0];
                    var tagId = 0u;
                    if (uint.TryParse(tokens[1], out tagId))
                    {
                        // The global hash tag id is swapped for the audio tracks tag id; any other
                        // id passes through unchanged.
                        var tabTagId = tagId == tags.Global.Hash.Id ? tags.Audio.Tracks.Id : tagId;
                        parameters.Add(aCreateFn(label, tabTagId));
                    }
                }
            }

            return parameters;
        }

        protected List<TParameter> GetTabsFromStreamingService<TParameter>(string aStreamingServiceId, string[] aLocale, Func<string, uint, TParameter> aCreateFn) where TParameter : TNavigationParameters
        {
            var endpoint = iModel.MediaEndpointManager.MediaEndpoint(aStreamingServiceId).Value.Value;
            var parameters = new List<TParameter>();

            if (endpoint != null)
            {
                // The returned list is the one assigned here only if FetchTabs runs its callback
                // before returning; otherwise the caller gets the empty list created above.
                endpoint.FetchTabs(tabs => {
                    parameters = ParseTabParamsFromEndpoint(tabs, aCreateFn);
                }, aLocale);
            }
            return parameters;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Guarded so that a second Dispose does nothing.
                if (!disposed)
                {
                    disposed = true;

                    iDisposeHandler.Dispose();
                    iTabsController.Dispose();
                }
            }
        }

        bool iLoading;

        readonly TabsController iTabsController;
        IEnumerable<ITabViewModel> iTabs;
        Action iLoadCompletedOnResume;
        private bool hasSelectedFirstTab;
        private bool disposed;
    }
}
