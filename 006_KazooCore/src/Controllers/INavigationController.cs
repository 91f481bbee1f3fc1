/*
 * Central navigation contract. Callers ask for a view model by type, with typed parameters or a
 * string dictionary, or pass an instance directly. The view model then reports back through
 * ViewModelInitialised, ViewModelLoaded and ViewModelClosed. Back and root navigation are exposed
 * separately for the main frame and the split view, each with an observable that says whether the
 * move is currently possible. Lookups by id return a showing flag, parameters or a view-state
 * entry, and WaitForViewModel returns a task that yields the typed view model for an id.
 */
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Kazoo.Core.Controllers
{
    public interface INavigationController
    {
        void ShowViewModel<TViewModel, TNavigationParameters>(TNavigationParameters aParameters)
            where TViewModel : INavigableViewModel
            where TNavigationParameters : INavigationParameters;
        void ShowViewModel(INavigableViewModel aViewModel);
        void ShowViewModel<TViewModel>() where TViewModel : IMvxViewModel;
        void ShowViewModel<TViewModel>(IDictionary<string, string> aParameterValues) where TViewModel : IMvxViewModel;
        void ViewModelInitialised(IMvxViewModel aViewModel);
        void ViewModelLoaded(IMvxViewModel aViewModel, bool aCached);

        IObservable<bool> CanMainFrameNavigateBack { get; }
        IObservable<bool> CanSplitViewNavigateBack { get; }
        IObservable<bool> CanMainFrameNavigateRoot { get; }

        void MainFrameNavigateBack();
        void SplitViewNavigateBack();
        void MainFrameNavigateRoot();

        bool IsShowing(string id);

        INavigableViewModel FindViewModel(MvxViewModelRequest aRequest);
        Task<T> WaitForViewModel<T>(string id) where T: INavigableViewModel;
        INavigationParameters FindParameters(string aId);

        void ViewModelClosed(IMvxViewModel aViewModel);

        /// <summary>
        /// This property has only a setter, so whether a split view exists is pushed in from
        /// outside and can't be read back here.
        /// </summary>
        bool IsSplitViewAvailable { set; }
        IObservable<bool> Navigating { get; }

        IObservable<IModelViewState> ViewState { get; }
        ViewStateEntry FindEntry(string aId);
    }
}
