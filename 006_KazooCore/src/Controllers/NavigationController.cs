/*
 * Keeps a tree of view-state entries in step with MvvmCross view-model navigation, and turns that
 * tree into back, root and split-view back actions. ShowViewModel records each request in the tree
 * first. It may close or later replay existing stacks, then packs the parameters into one
 * serialized string and hands off to base MvvmCross navigation. The loader callbacks attach
 * view-model instances to entries, then clear and dispose them on close. Every tree change ends in
 * OnViewStateChanged, which rebuilds the navigation actions and publishes the state and
 * can-navigate flags on behavior subjects. A list of loading ids drives Navigating, and
 * iPoppingViewStacks pauses action rebuilding while stacks are being closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;

using CyreTro.Os.App;

using meldaTo;

using Kazoo.Core.Helpers;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core.Controllers
{
    public class NavigationController
        : MvxNavigatingObject
        , INavigationController
        , IDisposable
    {
        public NavigationController(
                IModelViewState aModelViewState
            ,   ILog aLog
            ,   IWatchableThread aWatchableThread
            ,   IAppSettings aSettings)
        {
            iModelViewState = aModelViewState;
            iLog = aLog;

            iWatchableThread = aWatchableThread;

            // The callback keeps iVerboseLogging in step with the setting, so Log reads a cached
            // flag instead of querying settings. The subscription is released in Dispose.
            iVerboseLoggingSubscription = aSettings.Subscribe<bool>(() => aSettings.VerboseLogging, verbose => {
                iVerboseLogging = verbose;
            });

            // All three can-navigate subjects start false, and stay false until UpdateBackState
            // assigns a matching action.
            iObservableCanMainFrameNavigateBack = new BehaviorSubject<bool>(false);
            iObservableCanMainFrameNavigateRoot = new BehaviorSubject<bool>(false);
            iObservableCanSplitViewNavigateBack = new BehaviorSubject<bool>(false);
            iObservableNavigating = new BehaviorSubject<bool>(false);
            // Holds parameter ids, not instances. SetLoading keeps each id at most once, so
            // Navigating reflects whether any distinct id is still loading.
            iLoadingViewModels = new List<string> ();
            // The subject always carries the same IModelViewState instance, so subscribers see the
            // live, mutated tree rather than a snapshot.
            iObservableViewState = new BehaviorSubject<IModelViewState>(aModelViewState);
            // Pruning runs before the first UpdateBackState, so restored root children that should
            // not persist are gone before any back or root action is computed from them.
            PruneViewState();

            UpdateBackState();
        }

        /// <summary>
        /// True only when an entry with this id is on the root's active child stack and currently
        /// holds a view model. An entry kept in the tree after its view model closed counts as not
        /// showing, and a null root gives false.
        /// </summary>
        public bool IsShowing(string id)
        {
            var root = iModelViewState.Root;
            return root?.ActiveChildStack.Any(itm => itm.Parameters.Id == id && itm.ViewModel != null) ?? false;
        }

        /// <summary>
        /// Polls FindEntry on a thread-pool thread every 50 ms until the entry holds a view model
        /// or kWaitTimeout passes, which is at most about 200 polls over 10 s. On success the view
        /// model is cast to T, so a different type throws InvalidCastException.
        /// </summary>
        public Task<T> WaitForViewModel<T>(string id)
            where T: INavigableViewModel
        {
            var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(kWaitTimeout));

            var task = Task.Run(() => {
                while (!cts.IsCancellationRequested) {
                    var vm = FindEntry(id);
                    if (vm?.ViewModel != null) {
                        return (T)vm.ViewModel;
                    }

                    Thread.Sleep(50);
                }

                // The loop only exits once the token is cancelled, so this throws. Because the
                // same token was passed to Task.Run, the returned task ends in the Canceled state.
                cts.Token.ThrowIfCancellationRequested();

                return default(T);
            } , cts.Token);

            // The token source is disposed once the polling task finishes, whatever the outcome.
            // Callers await the polling task itself, not this continuation.
            task.ContinueWith(_ => cts.Dispose());

            return task;
        }

        #region INavigationController

        #region Properties

        /// <summary>
        /// A BehaviorSubject, so a new subscriber immediately receives the current tree.
        /// </summary>
        public IObservable<IModelViewState> ViewState { get { return iObservableViewState; } }
        /// <summary>
        /// Emits true when the first id starts loading and false when the last one clears; see
        /// SetLoading.
        /// </summary>
        public IObservable<bool> Navigating { get { return iObservableNavigating; } }

        #endregion

        /// <summary>
        /// Read only inside AllowSplitViewBrowsing. Setting it does not rebuild the navigation
        /// actions until the next OnViewStateChanged.
        /// </summary>
        public bool IsSplitViewAvailable { get; set; }

        #region Methods
        /// <summary>
        /// Runs whatever action UpdateBackState last built, and does nothing if there is none. Each
        /// action pops entries and then calls OnViewStateChanged, which builds a fresh set of
        /// actions.
        /// </summary>
        public virtual void MainFrameNavigateBack()
        {
            if (iMainFrameNavigateBackAction != null) {
                iMainFrameNavigateBackAction();
            }
        }

        public virtual void MainFrameNavigateRoot()
        {
            if (iMainFrameNavigateRootAction != null) {
                iMainFrameNavigateRootAction();
            }
        }

        public virtual void SplitViewNavigateBack()
        {
            if (iSplitViewNavigateBackAction != null) {
                iSplitViewNavigateBackAction();
            }
        }

        /// <summary>
        /// Updated after every UpdateBackState with whether the matching action is non-null.
        /// </summary>
        public IObservable<bool> CanMainFrameNavigateBack { get { return iObservableCanMainFrameNavigateBack; } }

        public IObservable<bool> CanMainFrameNavigateRoot { get { return iObservableCanMainFrameNavigateRoot; } }

        public IObservable<bool> CanSplitViewNavigateBack { get { return iObservableCanSplitViewNavigateBack; } }
        #endregion

        #endregion

        #region IMvxViewModelLoader
        /// <summary>
        /// These plain overloads pass no navigation parameters and skip SetLoading. The tree learns
        /// of the view model only if it is navigable and ViewModelInitialised later registers it.
        /// </summary>
        public virtual void ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel
        {
            base.ShowViewModel(typeof(TViewModel), new Dictionary<string, string>(), null);
        }

        public virtual void ShowViewModel<TViewModel>(IDictionary<string, string> aParameterValues) where TViewModel : IMvxViewModel
        {
            base.ShowViewModel(typeof(TViewModel), aParameterValues, null);
        }
        #endregion IMvxViewModelLoader

        #region IKazooViewModelLoader

        #region Methods
        /// <summary>
        /// Lets the loader reuse an existing instance. A request with serialized parameters
        /// resolves through the entry with that parameter Id. Other requests resolve only for
        /// KazooViewModel, and then to the root's view model. An entry that exists without a view
        /// model yields null.
        /// </summary>
        public virtual INavigableViewModel FindViewModel(MvxViewModelRequest aRequest)
        {
            if (NavigationHelper.CanDeserializeParameters(aRequest)) {
                var parameters = NavigationHelper.ExtractNavigationParameters(aRequest);
                if (parameters != null) {
                    var id = parameters.Id;
                    var vmEntry = iModelViewState.Find(parameters.Id);
                    if (vmEntry != null) {
                        return vmEntry.ViewModel;
                    }
                }
            }
            else if (aRequest.ViewModelType == typeof(KazooViewModel)) {
                if (iModelViewState.Root != null && iModelViewState.Root.ViewModel != null) {
                    return iModelViewState.Root.ViewModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the stored parameters even after the entry's view model has closed, or null for
        /// an id not in the tree.
        /// </summary>
        public virtual INavigationParameters FindParameters(string aId)
        {
            var vmEntry = iModelViewState.Find(aId);
            if (vmEntry != null) {
                return vmEntry.Parameters;
            }

            return null;
        }

        /// <summary>
        /// A fresh, non-replayed navigation with no existing instance to attach.
        /// </summary>
        public virtual void ShowViewModel<TViewModel, TNavigationParameters>(TNavigationParameters aParameters)
            where TViewModel : INavigableViewModel
            where TNavigationParameters : INavigationParameters
        {
            ShowViewModel(typeof(TViewModel), aParameters, false, null);
        }

        /// <summary>
        /// Navigates using the instance's own type and parameters, and attaches the instance to its
        /// entry before base navigation, so FindViewModel returns it for that id.
        /// </summary>
        public virtual void ShowViewModel(INavigableViewModel aViewModel)
        {
            ShowViewModel(aViewModel.GetType(), aViewModel.Parameters, false, aViewModel);
        }

        #endregion

        #endregion

        #region IMvxViewModelLoaderCallbacks

        /// <summary>
        /// Closes depth-first. Each child is closed recursively and removed unless it persists in
        /// its parent. Then this entry's view model is disposed when eligible and detached.
        /// Finally, unless the entry itself persists, its active stack is closed and the entry is
        /// removed from its parent. Non-navigable view models are only disposed.
        /// </summary>
        public virtual void ViewModelClosed(IMvxViewModel aViewModel)
        {
            var navigableViewModel = aViewModel as INavigableViewModel;
            if (navigableViewModel != null) {
                Log(string.Format("NavigationController.ViewModelClosed: {0}", navigableViewModel.Parameters));

                var entry = iModelViewState.Find(navigableViewModel.Parameters.Id);
                if (entry != null) {
                    // The children are copied to a list because the recursive calls remove
                    // children from entry.Children while this loop runs.
                    var childrenToClose = entry.Children.Select(c => c.Value).ToList();
                    foreach (var childEntry in childrenToClose) {
                        if (childEntry.ViewModel != null)
                            ViewModelClosed(childEntry.ViewModel);

                        // The Contains check is needed because the recursive close may already
                        // have removed this child from the entry.
                        if (entry.Contains(childEntry) && !ViewStateLogic.ShouldPersistViewStateInParent(childEntry)) {
                            entry.RemoveChild(childEntry);

                            if (childEntry == iModelViewState.BrowsableLeaf) {
                                iModelViewState.BrowsableLeaf = null;
                            }
                        }
                    }
                    if (ShouldDispose(entry.ViewModel)) {
                        Log(string.Format("NavigationController.ViewModelClosed - disposing {0}", navigableViewModel.Parameters));
                        entry.ViewModel.DisposeIfDisposable();
                    }

                    // The view model is cleared even for persisted entries. The entry keeps its
                    // parameters for a later replay, but IsShowing and WaitForViewModel now treat
                    // it as absent.
                    entry.ViewModel = null;
                    if (!ViewStateLogic.ShouldPersistViewStateInParent(entry)) {
                        CloseViewStack(entry.ActiveChildStack);
                        entry.Parent.RemoveChild(entry);

                        if (entry == iModelViewState.BrowsableLeaf) {
                            iModelViewState.BrowsableLeaf = null;
                        }
                    }

                    // Fires once per closed navigable entry, including recursive children, so one
                    // close can produce several notifications.
                    OnViewStateChanged();
                }
            }
            else {
                if (ShouldDispose(aViewModel)) {
                    aViewModel.DisposeIfDisposable();
                }
            }
        }

        /// <summary>
        /// AddOrUpdate keyed by the view model's own parameters makes sure an entry exists even
        /// when the navigation did not pass through this controller's ShowViewModel.
        /// </summary>
        public virtual void ViewModelInitialised(IMvxViewModel aViewModel)
        {
            var navigableViewModel = aViewModel as INavigableViewModel;
            if (navigableViewModel != null) {
                Log(string.Format("NavigationController.ViewModelInitialised: {0}", navigableViewModel.Parameters));

                var entry = iModelViewState.AddOrUpdate(navigableViewModel.Parameters, navigableViewModel.GetType());
                entry.ViewModel = navigableViewModel;

                OnViewStateChanged();
            }
        }

        /// <summary>
        /// Ends the loading mark that ShowViewModel set for this id; the cached flag does not
        /// change the outcome.
        /// </summary>
        public virtual void ViewModelLoaded(IMvxViewModel aViewModel, bool aCached)
        {
            var navigableViewModel = aViewModel as INavigableViewModel;
            if (navigableViewModel != null) {
                Log(string.Format("NavigationController.ViewModelLoaded: {0}", navigableViewModel.Parameters));

                SetLoading(false, navigableViewModel.Parameters);
            }
        }
        #endregion IMvxViewModelLoaderCallbacks

        /// <summary>
        /// Searches the whole tree by id.
        /// </summary>
        public ViewStateEntry FindEntry(string aId)
        {
            return iModelViewState.Find(aId);
        }

        #region Protected

        /// <summary>
        /// The order matters. First loading is marked. Then the parent is resolved, and the request
        /// is dropped if the parent is unknown. The parent's current stack may be closed, and a
        /// matching child may be recreated. Next the entry is added or updated and ordered in the
        /// parent, the base navigation runs, the old stack is replayed, and subscribers are
        /// notified.
        /// </summary>
        protected void ShowViewModel(Type aVMType, INavigationParameters aParameters, bool aIsReplayed, INavigableViewModel aViewModel)
        {
            SetLoading(true, aParameters);

            Log(string.Format("NavigationController.ShowViewModel: {0}, {1}, Replayed:{2}", aVMType, aParameters, aIsReplayed));

            IEnumerable<ViewStateEntry> replayStack = Enumerable.Empty<ViewStateEntry>();

            ViewStateEntry parent = null;
            bool wasMatched = false;
            // Requests without a ParentId skip all sibling handling and are only added to the
            // tree.
            if (aParameters.ParentId != null) {
                parent = iModelViewState.Find(aParameters.ParentId);
                if (parent == null) {
                    SetLoading(false, aParameters);
                    return;
                }

                // Pop any children to end the stack if the child is different based on some bespoke rules 
                if (parent.ActiveChild != null && parent.ActiveChild.Parameters.Id != aParameters.Id) {
                    var activeChild = parent.ActiveChild;
                    // The current active child's stack is closed only when neither the new type
                    // nor the active child is modal, the active child is not a tab, and the new
                    // type is not search. For example, opening a modal leaves the page beneath it
                    // open.
                    var shouldClose = !ViewModelLogic.IsModalViewModel(aVMType) &&
                                      !ViewStateLogic.IsModalViewModel(activeChild) &&
                                      !ViewStateLogic.IsTabViewModel(activeChild) &&
                                      !ViewModelLogic.IsSearchViewModel(aVMType);
                    if (shouldClose) {
                        Log(string.Format("NavigationController.ShowViewModel: Close active child : {0}", activeChild.Parameters.Id));
                        CloseViewStack(parent.ActiveChildStack);

                        // && binds tighter than ||, so there are two cases. Either a blank view
                        // model replaces an edit-playlist child, or the old child is still in a
                        // parent that allows only one child and the new type is not blank.
                        var shouldRemove = (ViewModelLogic.IsBlankViewModel(aVMType) && ViewStateLogic.IsEditPlaylistViewModel(parent.ActiveChild)) ||
                                           parent.Contains(activeChild) && !ViewStateLogic.SupportsMultipleChildren(parent) && !ViewModelLogic.IsBlankViewModel(aVMType);
                        if (shouldRemove) {
                            parent.RemoveChild(activeChild);

                            // Whenever an entry leaves the tree, it is cleared as BrowsableLeaf so
                            // that UpdateBrowsableLeaf can choose a new leaf.
                            if (activeChild == iModelViewState.BrowsableLeaf) {
                                iModelViewState.BrowsableLeaf = null;
                            }
                        }
                    }
                }

                // Check to see if the id was matched
                var matchedChild = parent.Find(aParameters.Id);
                // The target id already has an entry under this parent, so this counts as a return
                // to it rather than a first visit.
                if (matchedChild != null) {
                    wasMatched = true;

                    // For persisted entries, Merge is called with the stored parameters so that
                    // earlier state is carried into the new request.
                    if (ViewStateLogic.ShouldPersistViewStateInParent(matchedChild)) {
                        aParameters.Merge(matchedChild.Parameters);
                    }

                    if (!ViewStateLogic.ShouldPersistViewStateInParent(matchedChild) || ViewStateLogic.IsKazooViewModel(parent)) {
                        // Force a recreation of the view model being navigated to (otherwise, 
                        // you'll get a black screen because the leaf child has been removed from the tree)
                        matchedChild.Parameters.PreventAnimationOnClose = true;
                        // The descendants are closed before the entry itself, and both close
                        // without animation.
                        CloseViewStack(matchedChild.ActiveChildStack, true);
                        CloseViewModel(matchedChild, true);
                    }

                    // For a tab entry this is true only if it already has children. For any other
                    // entry it is always true; for example, a tab entry with no children gets
                    // false.
                    aParameters.PreventNavigateDownOnFirstItem = ViewStateLogic.IsTabViewModel(matchedChild) ? matchedChild.Children.Any() : true;
                    // For tabs, this checks whether any child still holds a view model. Otherwise
                    // it checks the entry itself, which the close above may just have cleared.
                    var hasTabsHostChildren = ViewStateLogic.IsTabViewModel(matchedChild) ? matchedChild.Children.Any(v => v.Value.ViewModel != null) : matchedChild.ViewModel != null;

                    // Replay only for non-root types and non-replayed requests, when nothing under
                    // the match is live. Requiring a non-replayed request stops ReplayViewStack,
                    // which passes true, from starting further replays.
                    if (!ViewModelLogic.IsKazooViewModel(aVMType) && !aIsReplayed && !hasTabsHostChildren) {
                        // Clean up and recreate the child stack
                        replayStack = matchedChild.ActiveChildStack;
                    }
                }
            }

            // Replayed or re-visited entries open without animation; only first visits animate.
            aParameters.IsReplayed = aIsReplayed;
            aParameters.PreventAnimationOnOpen = aIsReplayed || wasMatched;

            // The entry is placed in the tree before base navigation starts, so later lookups for
            // this id find it.
            var vmEntry = iModelViewState.AddOrUpdate(aParameters, aVMType);
            // Blank entries are added to the tree but never made the parent's active child or
            // reordered.
            if (parent != null && !ViewStateLogic.IsBlankViewModel(vmEntry)) {

                // Sanity check - pop it back to the top of the stack?
                var parentIsSearchOrModal = ViewStateLogic.IsSearchViewModel(parent.ActiveChild) || ViewStateLogic.IsModalViewModel(parent.ActiveChild);
                // parentIsSearchOrModal is read before any reordering. A new search or modal entry
                // first pushes the current child to the top of the stack. If the current child is
                // itself search or modal, the new entry is only pushed to the top, and the open
                // search or modal stays active.
                var newIsSearchOrModal = ViewStateLogic.IsSearchViewModel(vmEntry) || ViewStateLogic.IsModalViewModel(vmEntry);
                if (parent.ActiveChild != null && newIsSearchOrModal) {
                    parent.PushToTopOfStack(parent.ActiveChild);
                }

                if (!parentIsSearchOrModal) {
                    parent.ActiveChild = vmEntry;
                }
                else {
                    parent.PushToTopOfStack(vmEntry);
                }
            }

            // This attaches the caller's instance so the loader can reuse it.
            if (aViewModel != null) {
                vmEntry.ViewModel = aViewModel;
            }

            // Base navigation receives a single string parameter holding all the serialized
            // navigation parameters, under the key that FindViewModel's deserialization checks
            // for.
            base.ShowViewModel(aVMType, new Dictionary<string, string>{ { kSerializedParametersIdentifier, NavigationParameterSerialization.Serialize(aParameters) } }, null);

            // The replay runs after the parent is shown. Each former descendant is shown again as
            // a replayed request, in stack order.
            if (replayStack.Any()) {
                ReplayViewStack(replayStack);
            }

            OnViewStateChanged();
        }

        /// <summary>
        /// Skipped while stacks are closing, because each close calls back into OnViewStateChanged
        /// mid-pop, and the caller rebuilds the actions afterwards. With no root, the flags keep
        /// their previous values. Otherwise all three actions are reset and at most one strategy is
        /// chosen, based on the root's active child.
        /// </summary>
        private void UpdateBackState()
        {
            // Guard for shutting down
            if (iPoppingViewStacks || iModelViewState.Root == null) {
                return;
            }

            UpdateBrowsableLeaf();

            iMainFrameNavigateBackAction = null;
            iMainFrameNavigateRootAction = null;
            iSplitViewNavigateBackAction = null;

            var root = iModelViewState.Root;
            var allowSplitViewBrowsing = AllowSplitViewBrowsing(root);

            var activeChild = root.ActiveChild;
            var browseView = iModelViewState.BrowsableLeaf;

            // Settings is checked first and needs no browsable leaf. The other strategies apply
            // only while a browsable leaf exists; otherwise all three actions stay null.
            if (ViewStateLogic.IsSettingsViewModel(activeChild)) {
                SetNavigationActionsForSettingsRoot(root, activeChild);
            }
            else if (browseView != null) {
                if (ViewStateLogic.IsSearchVisible(root)) {
                    SetNavigationActionsForSearchRoot(root, activeChild, browseView, allowSplitViewBrowsing);
                } else if (ViewStateLogic.IsTabsHostViewModel(activeChild)) {
                    SetNavigationActionsForTabbedRoot(root, activeChild, browseView, allowSplitViewBrowsing);
                }
                else if (ViewStateLogic.IsPlaylistsRoot(activeChild)) {
                    SetNavigationActionsForPlaylistsRoot(activeChild, browseView, allowSplitViewBrowsing);
                }
                else if (ViewStateLogic.IsBrowsableTileRoot(activeChild)) {
                    SetNavigationActionsForHeirarchicalRoot(activeChild, browseView);
                }
            }

            // These are published after every rebuild, even when the values did not change.
            iObservableCanMainFrameNavigateBack.OnNext(iMainFrameNavigateBackAction != null);
            iObservableCanMainFrameNavigateRoot.OnNext(iMainFrameNavigateRootAction != null);
            iObservableCanSplitViewNavigateBack.OnNext(iSplitViewNavigateBackAction != null);
        }

        /// <summary>
        /// Back pops from the settings entry up to the root, which closes settings; there is no
        /// root or split-view action.
        /// </summary>
        private void SetNavigationActionsForSettingsRoot(ViewStateEntry aKazooView, ViewStateEntry aSettingsRoot)
        {
            iMainFrameNavigateBackAction = () => {
                PopTo(aSettingsRoot, aKazooView, false);
                OnViewStateChanged();
            };

            // Do nothing for root, and none for split view root
            iMainFrameNavigateRootAction = null;
            iSplitViewNavigateBackAction = null;
        }

        /// <summary>
        /// Inside search tabs, back pops one level when split browsing with a non-pane leaf, or
        /// when not split and the stack is deeper than one. In every other case back pops the leaf
        /// all the way to the root, which leaves search.
        /// </summary>
        private void SetNavigationActionsForSearchRoot(ViewStateEntry aKazooView, ViewStateEntry aSearchRoot, ViewStateEntry aLeafView, bool aSplitViewBrowsing)
        {
            var searchChild = aSearchRoot.ActiveChild;
            if (ViewStateLogic.IsSearchTabsViewModel(searchChild)) {
                if (aSplitViewBrowsing && !ViewStateLogic.IsSplitPaneView(aLeafView)) {
                    iMainFrameNavigateBackAction = () => {
                        PopTo(aLeafView, aLeafView.Parent, false);
                        OnViewStateChanged();
                    };
                }
                else if(!aSplitViewBrowsing) {
                    // For example, a search tabs stack of results then album lets back pop the
                    // album only. With results alone, back falls through to closing the search.
                    if (searchChild.ActiveChildStack.Count() > 1) {
                        iMainFrameNavigateBackAction = () => {
                            PopTo(aLeafView, aLeafView.Parent, false);
                            OnViewStateChanged();
                        };
                    }
                }
            }

            if (iMainFrameNavigateBackAction == null) {
                iMainFrameNavigateBackAction = () => {
                    PopTo(aLeafView, aKazooView, false);
                    OnViewStateChanged();
                };
            }

            // Root pops everything below the root without animation. If the root still has a stack
            // afterwards, it pops the last entry and shows the root's active child again as a
            // fresh, non-replayed request.
            iMainFrameNavigateRootAction = () => {
                PopTo(aLeafView, aKazooView, true);

                // Replay any modals
                if (aKazooView.ActiveChildStack.Any()) {
                    // The active child is read after the first pop, so it reflects what remains
                    // once the leaf's chain is closed.
                    var kazooViewActiveChild = aKazooView.ActiveChild;
                    var lastChild = aKazooView.ActiveChildStack.Last();

                    PopTo(lastChild, aKazooView, true);
                    ShowViewModel(ViewStateLogic.GetVMType(kazooViewActiveChild), kazooViewActiveChild.Parameters, false, null);
                }

                OnViewStateChanged();
            };

            // Split-view back is offered only when the search stack holds more than one left-pane
            // entry. It pops the leaf to the parent of the last such entry.
            if (aSplitViewBrowsing && ViewStateLogic.IsSearchTabsViewModel(searchChild)) {
                var expandableChildren = searchChild.ActiveChildStack.Where(v => ViewStateLogic.IsSplitPaneLeftView(v));
                if (expandableChildren.Count() > 1) {
                    iSplitViewNavigateBackAction = () => {
                        PopTo(aLeafView, expandableChildren.Last().Parent, false);
                        OnViewStateChanged();
                    };
                }
            }
        }

        /// <summary>
        /// Nothing is set while the leaf is the tab host itself. Back follows the same split and
        /// non-split rules as search.
        /// </summary>
        private void SetNavigationActionsForTabbedRoot(ViewStateEntry aKazooView, ViewStateEntry aBrowseRoot, ViewStateEntry aLeafView, bool aSplitViewBrowsing)
        {
            if (aLeafView != aBrowseRoot) {
                if (aSplitViewBrowsing && !ViewStateLogic.IsSplitPaneView(aLeafView)) {
                    iMainFrameNavigateBackAction = () => {
                        PopTo(aLeafView, aLeafView.Parent, false);
                        OnViewStateChanged();
                    };
                }
                else if(!aSplitViewBrowsing) {
                    if (aBrowseRoot.ActiveChildStack.Count() > 1) {
                        iMainFrameNavigateBackAction = () => {
                            PopTo(aLeafView, aLeafView.Parent, false);
                            OnViewStateChanged();
                        };
                    }
                }

                // Split browsing keeps one more level on screen, so root needs a deeper stack. For
                // example, when not split, a stack of tab then album has a count of 2, which
                // allows root; a stack of tab alone does not.
                var allowRootBrowse = aSplitViewBrowsing ? aBrowseRoot.ActiveChildStack.Count() > 2 : aBrowseRoot.ActiveChildStack.Count() > 1;
                if (allowRootBrowse) {
                    // Root pops to the root view, then shows its previous active child again with
                    // its stored parameters.
                    iMainFrameNavigateRootAction = () => {
                        var kazooViewActiveChild = aKazooView.ActiveChild;
                        PopTo(aLeafView, aKazooView, true);
                        ShowViewModel(ViewStateLogic.GetVMType(kazooViewActiveChild), kazooViewActiveChild.Parameters, false, null);
                        OnViewStateChanged();
                    };
                }

                // Allow to move back from split browsing
                if (aSplitViewBrowsing && ViewStateLogic.IsSplitPaneView(aLeafView)) {
                    // Back targets the second-to-last left pane. With left panes A, B and C, it
                    // pops to B and then replays B's parent's stack to show the panes again. Count
                    // > 1 keeps ElementAt in range.
                    var expandableChildren = aBrowseRoot.ActiveChildStack.Where(v => ViewStateLogic.IsSplitPaneLeftView(v));
                    if (expandableChildren.Count() > 1) {
                        iSplitViewNavigateBackAction = () => {
                            var viewState = expandableChildren.ElementAt(expandableChildren.Count() - 2);
                            PopTo(aLeafView, viewState, false);
                            ReplayViewStack(viewState.Parent.ActiveChildStack);
                            OnViewStateChanged();
                        };
                    }
                }
            }
        }

        /// <summary>
        /// When not split and the stack is non-empty, root pops the same single level as back, only
        /// without animation. When split, only back is offered, and only for a leaf outside the
        /// split pane.
        /// </summary>
        private void SetNavigationActionsForPlaylistsRoot(ViewStateEntry aPlaylistsRoot, ViewStateEntry aLeafView, bool aSplitViewBrowsing)
        {
            if (!aSplitViewBrowsing && aPlaylistsRoot.ActiveChildStack.Any()) {
                // Back from leaf
                iMainFrameNavigateBackAction = () => {
                    PopTo(aLeafView, aLeafView.Parent, false);
                    OnViewStateChanged();
                };
                // Root from leaf
                iMainFrameNavigateRootAction = () => {
                    PopTo(aLeafView, aLeafView.Parent, true);
                    OnViewStateChanged();
                };
            }
            else if (aSplitViewBrowsing && !ViewStateLogic.IsSplitPaneView(aLeafView) && aPlaylistsRoot.ActiveChildStack.Any()) {
                iMainFrameNavigateBackAction = () => {
                    PopTo(aLeafView, aLeafView.Parent, false);
                    OnViewStateChanged();
                };
            }
        }

        /// <summary>
        /// Both actions need a non-empty stack. Back pops one level, while root pops everything
        /// down to the browse root without animation.
        /// </summary>
        private void SetNavigationActionsForHeirarchicalRoot(ViewStateEntry aBrowseRoot, ViewStateEntry aLeafView)
        {
            if (aBrowseRoot.ActiveChildStack.Any()) {
                iMainFrameNavigateBackAction = () => {
                    PopTo(aLeafView, aLeafView.Parent, false);
                    OnViewStateChanged();
                };
                iMainFrameNavigateRootAction = () => {
                    PopTo(aLeafView, aBrowseRoot, true);
                    OnViewStateChanged();
                };
            }
        }

        /// <summary>
        /// The leaf is the last entry on the root's active stack, tracked only while the root's
        /// active child is a browsable root. Otherwise the leaf is left unchanged, unless there is
        /// no root.
        /// </summary>
        private void UpdateBrowsableLeaf()
        {
            var root = iModelViewState.Root;
            if (root != null) {
                var latestChild = root.ActiveChildStack.LastOrDefault();

                // Only update the browsable leaf if if any children from the current browse root is pushed onto our view stack
                if (ViewStateLogic.IsBrowsableRoot(root.ActiveChild) && latestChild != iModelViewState.BrowsableLeaf)
                    iModelViewState.BrowsableLeaf = latestChild;
            }
            else {
                iModelViewState.BrowsableLeaf = null;
            }
        }

        /// <summary>
        /// Walks parent links upward from the entry, closing and detaching each entry until it
        /// reaches the ancestor, which stays open. The ancestor must be on the parent chain, or the
        /// asserts fire at the top. For example, PopTo(C, A) with C under B under A closes C and
        /// then B.
        /// </summary>
        private void PopTo(ViewStateEntry aEntry, ViewStateEntry aAncestor, bool aPreventAnimation)
        {
            Do.Assert(aEntry != null);
            Do.Assert(aAncestor != null);

            iPoppingViewStacks = true;

            while (aEntry != aAncestor) {
                var entryToRemove = aEntry;
                aEntry = aEntry.Parent;
                Do.Assert(aEntry != null);

                CloseViewModel(entryToRemove, aPreventAnimation); // Can reset state

                // Closing can already remove the entry from its parent through ViewModelClosed,
                // hence the Contains check.
                if (aEntry.Contains(entryToRemove)) {
                    aEntry.RemoveChild(entryToRemove);
                }

                if (entryToRemove == iModelViewState.BrowsableLeaf) {
                    iModelViewState.BrowsableLeaf = null; // Removing the browsable context view - reset leaf
                }
            }

            iPoppingViewStacks = false;
        }

        private void CloseViewStack(IEnumerable<ViewStateEntry> aViewStack)
        {
            CloseViewStack(aViewStack, false);
        }

        /// <summary>
        /// Closes deepest first and skips tab entries and entries without a live view model.
        /// Entries are not removed here; ViewModelClosed removes those that do not persist.
        /// </summary>
        private void CloseViewStack(IEnumerable<ViewStateEntry> aViewStack, bool aPreventAnimation)
        {
            iPoppingViewStacks = true;

            foreach (var viewState in aViewStack.Reverse()) {
                // Ignore the tab host VM for multi tabs (because its still kinda used to navigate)
                if (viewState.ViewModel != null && !ViewStateLogic.IsTabViewModel(viewState))
                {
                    CloseViewModel(viewState, aPreventAnimation);
                }
            }

            iPoppingViewStacks = false;
        }

        /// <summary>
        /// Shows each entry again from top to bottom as a replayed request, and stops at the first
        /// tab entry, so nothing after it is replayed.
        /// </summary>
        private void ReplayViewStack(IEnumerable<ViewStateEntry> aViewStack)
        {
            foreach (var viewState in aViewStack) {
                Log(string.Format("NavigationController.ReplayViewStack: Navigate: {0}", viewState));

                var vmType = ViewStateLogic.GetVMType(viewState);
                if(ViewStateLogic.IsTabViewModel(viewState)) {
                    break;
                }

                ShowViewModel(vmType, viewState.Parameters, true, null);
            }
        }

        private void CloseViewModel(ViewStateEntry aEntry)
        {
            CloseViewModel(aEntry, false);
        }

        private void CloseViewModel(ViewStateEntry aEntry, bool aPreventAnimation)
        {
            // Won't have a view model if the ViewModel navigated back to another ViewModel via a refresh
            // vs navigating to a page (and coming back to it etc)
            if (aEntry.ViewModel != null) {
                Log(string.Format("NavigationController.CloseViewModel {0}", aEntry.Parameters));

                // The close-animation flag is set before Close so the closing view can read it.
                aEntry.Parameters.PreventAnimationOnClose = aPreventAnimation;
                aEntry.ViewModel.Close();
                // If closing left the view model attached, ViewModelClosed is called directly, so
                // the tree cleanup runs either way.
                if (aEntry.ViewModel != null) {
                    ViewModelClosed(aEntry.ViewModel);
                }
            }
        }

        /// <summary>
        /// Writes only when verbose logging is on.
        /// </summary>
        private void Log(string aString)
        {
            if (iVerboseLogging) {
                iLog.Write(aString);
            }
        }



        #endregion Protected

        #region Private
        /// <summary>
        /// The back state is rebuilt first, so the can-navigate flags are already current when
        /// ViewState subscribers run.
        /// </summary>
        protected void OnViewStateChanged()
        {
            UpdateBackState();
            iObservableViewState.OnNext(iModelViewState);
        }

        /// <summary>
        /// Tab view models are never disposed here, which matches CloseViewStack leaving them open.
        /// </summary>
        private static bool ShouldDispose(IMvxViewModel aViewModel)
        {
            return aViewModel is IDisposable && !ViewModelLogic.IsTabViewModel(aViewModel.GetType());
        }

        /// <summary>
        /// Navigating turns true when the set goes from empty to non-empty, and false whenever it
        /// is empty after a clear. For example, showing A and then B emits true once. A loading
        /// keeps it true, and B loading emits false.
        /// </summary>
        private void SetLoading(bool aLoading, INavigationParameters aParameters)
        {
            if (aLoading) {
                if (!iLoadingViewModels.Any()) {
                    iObservableNavigating.OnNext(true);
                }

                if (!iLoadingViewModels.Contains(aParameters.Id)) {
                    iLoadingViewModels.Add(aParameters.Id);
                }
            }
            else {
                if (iLoadingViewModels.Contains(aParameters.Id)) {
                    iLoadingViewModels.Remove(aParameters.Id);
                }
                if (!iLoadingViewModels.Any()) {
                    iObservableNavigating.OnNext(false);
                }
            }
        }

        /// <summary>
        /// Split browsing normally follows IsSplitViewAvailable. The exception is deep in search
        /// tabs: with no results child it returns false, and a result tab allows it only when that
        /// tab is not a simple view.
        /// </summary>
        private bool AllowSplitViewBrowsing(ViewStateEntry aRoot)
        {
            // We do some special-cased logic to see if we are on a search results page, and then see what we're browsing,
            // as we try and avoid segregation at the last level of search results
            if (ViewStateLogic.IsKazooViewModel(aRoot)) {
                if (ViewStateLogic.IsSearchVisible(aRoot)) {
                    var searchChild = aRoot.ActiveChild;
                    Do.Assert(ViewStateLogic.IsSearchViewModel(searchChild));

                    var searchChildChild = searchChild.ActiveChild;
                    if (ViewStateLogic.IsSearchTabsViewModel(searchChildChild)) {
                        // Okay, we've got to the bottom of search results (or its a search radio result), so check if we're already at max level deep on search results
                        var resultsChild = searchChildChild.ActiveChild;
                        if (resultsChild == null) {
                            return false;
                        }

                        if (ViewStateLogic.IsSearchResultTab(resultsChild)) {
                            var searchResultsTabParameters = resultsChild.Parameters as ISearchTabbedNavigationParameters;
                            Do.Assert(searchResultsTabParameters != null);
                            return IsSplitViewAvailable && searchResultsTabParameters.PresentationHintSimpleView == false;
                        }
                    }
                }
            }

            return IsSplitViewAvailable;
        }

        /// <summary>
        /// Removes the root's direct children that should not persist; their descendants go with
        /// them. The list holds exactly the children for which ShouldPersistViewStateInParent is
        /// false.
        /// </summary>
        private void PruneViewState()
        {
            // We want to clear out any view states that shouldn't persist
            if (iModelViewState.Root != null) {
                var persistentViewStates = iModelViewState.Root.Children.Where(c => !ViewStateLogic.ShouldPersistViewStateInParent(c.Value)).Select(c => c.Value).ToList();
                if (persistentViewStates.Any()) {
                    foreach (var viewState in persistentViewStates) {
                        Log(string.Format("PruneViewState - removing {0} ({1})", viewState, viewState.ViewModelType));
                        iModelViewState.Root.RemoveChild(viewState);

                        if (viewState == iModelViewState.BrowsableLeaf) {
                            iModelViewState.BrowsableLeaf = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the settings subscription only.
        /// </summary>
        public void Dispose()
        {
            iVerboseLoggingSubscription.Dispose();
        }
        #endregion

        #region Data Members

        /// <summary>
        /// The timeout for WaitForViewModel, in milliseconds.
        /// </summary>
        private const int kWaitTimeout = 10000;

        private readonly IModelViewState iModelViewState;
        private readonly ILog iLog;

        /// <summary>
        /// The single dictionary key under which ShowViewModel passes the serialized navigation
        /// parameters to base navigation.
        /// </summary>
        internal const string kSerializedParametersIdentifier = "aSerializedNavigationParameters";

        /// <summary>
        /// True while PopTo or CloseViewStack runs, so that UpdateBackState returns early.
        /// </summary>
        private bool iPoppingViewStacks;

        private readonly BehaviorSubject<bool> iObservableCanMainFrameNavigateBack;
        private readonly BehaviorSubject<bool> iObservableCanMainFrameNavigateRoot;
        private readonly BehaviorSubject<bool> iObservableCanSplitViewNavigateBack;

        private readonly IDisposable iVerboseLoggingSubscription;
        private bool iVerboseLogging;

        /// <summary>
        /// These are rebuilt by each UpdateBackState. Their closures capture entries as they were
        /// when built, and every action calls OnViewStateChanged to replace them.
        /// </summary>
        private Action iMainFrameNavigateBackAction;
        private Action iMainFrameNavigateRootAction;
        private Action iSplitViewNavigateBackAction;

        private readonly BehaviorSubject<bool> iObservableNavigating;
        private readonly List<string> iLoadingViewModels;

        private readonly BehaviorSubject<IModelViewState> iObservableViewState;

        private readonly IWatchableThread iWatchableThread;
        #endregion
    }
}
