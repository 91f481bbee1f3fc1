/*
 * Base for view models reached through a navigation controller, typed by their parameter class.
 * Each instance starts with default parameters made by reflection. Init may replace these with
 * parameters deserialized from a string, and Initialise then reports the model to the controller
 * and runs OnInitialised. The ShowViewModel helpers stamp the child's ParentId with this model's
 * Id, or with a given id, before handing the child to the controller.
 */
using System;

using Kazoo.Core.Controllers;
using Kazoo.Core.Models;

using MvvmCross.Core.ViewModels;

using CyreTro.Os.App;

using MvvmCross.Platform;

namespace Kazoo.Core.ViewModels.Types
{
    public abstract class NavigableViewModel<TNavigationParameters> : SuspendableMvxViewModel, INavigableViewModel where TNavigationParameters : class, INavigationParameters
    {
        /// <summary>
        /// Resolves the model from the MvvmCross IoC container, so IModel must be registered before
        /// this constructor runs.
        /// </summary>
        public NavigableViewModel()
            : this(Mvx.Resolve<IModel>())
        {
        }

        public NavigableViewModel(IModel aModel)
        {
            iModel = aModel;
            iNavigationController = aModel.NavigationController;

            Parameters = CreateDefaultParameters();
        }

        protected void ShowViewModel<TViewModel, TChildParameters>(TChildParameters aParameters, string aParentId) where TViewModel : INavigableViewModel where TChildParameters : INavigationParameters
        {
            aParameters.ParentId = aParentId;
            iNavigationController.ShowViewModel<TViewModel, TChildParameters>(aParameters);
        }

        protected void ShowViewModel<TViewModel, TChildParameters>(TChildParameters aParameters) where TViewModel : INavigableViewModel where TChildParameters : INavigationParameters
        {
            aParameters.ParentId = Parameters.Id;
            iNavigationController.ShowViewModel<TViewModel, TChildParameters>(aParameters);
        }

        protected void ShowViewModel(INavigableViewModel aViewModel)
        {
            aViewModel.Parameters.ParentId = Parameters.Id;
            iNavigationController.ShowViewModel(aViewModel);
        }

        public abstract bool IsRoot { get; }
        public TNavigationParameters Parameters { get; set; }

        INavigationParameters INavigableViewModel.Parameters
        {
            get
            {
                return Parameters;
            }
            set
            {
                // A parameters object of another type becomes null through the as cast, and the
                // assertion in OnInitialised would then fail if Initialise runs afterwards.
                Parameters = value as TNavigationParameters;
            }
        }

        public void Init(string aSerializedNavigationParameters)
        {
            // A null string keeps the defaults created by the constructor.
            if (aSerializedNavigationParameters != null)
            {
                Parameters = NavigationParameterSerialization.Deserialize<TNavigationParameters>(aSerializedNavigationParameters);
            }

            Initialise();
        }

        public void Initialise()
        {
            iNavigationController.ViewModelInitialised(this);
            OnInitialised();
        }

        protected virtual TNavigationParameters CreateDefaultParameters()
        {
            // Needs a public parameterless constructor on TNavigationParameters, otherwise this
            // throws during construction of the view model.
            return Activator.CreateInstance<TNavigationParameters>();
        }

        protected virtual void OnInitialised()
        {
            Do.Assert(Parameters != null);
        }

        public virtual void Close()
        {
            // Close(this) is the MvvmCross overload that asks the presenter to close the given
            // view model.
            Close(this);
        }

        protected readonly INavigationController iNavigationController;
        protected readonly IModel iModel;
        protected IModel Model => iModel;
    }
}
