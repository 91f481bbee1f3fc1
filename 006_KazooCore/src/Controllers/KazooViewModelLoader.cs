/*
 * Lets the navigation controller hand back a view model it already holds before a new one is
 * built. Both load overloads ask the navigation controller first and fall back to the wrapped base
 * loader only when nothing is found. Either way they report the result back, with a flag saying
 * whether the instance was reused. Reload calls go straight to the base loader, with no lookup and
 * no report.
 */
using Kazoo.Core.ViewModels;
using MvvmCross.Core.ViewModels;

namespace Kazoo.Core.Controllers
{
        public class KazooViewModelLoader : IMvxViewModelLoader
        {
            private readonly IMvxViewModelLoader iBaseLoader;
            private readonly INavigationController iNavigationController;

            public KazooViewModelLoader(IMvxViewModelLoader aBaseLoader, INavigationController aNavigationController)
            {
                iBaseLoader = aBaseLoader;
                iNavigationController = aNavigationController;
            }

            public IMvxViewModel LoadViewModel(MvxViewModelRequest aRequest, IMvxBundle aSavedState)
            {
                IMvxViewModel vm = iNavigationController.FindViewModel(aRequest);
                // Captured before vm can be replaced, so the flag is true only when the navigation
                // controller supplied the instance.
                var found = vm != null;
                if (vm == null)
                {
                    vm = iBaseLoader.LoadViewModel(aRequest, aSavedState);
                }

                // Called for reused and newly loaded view models alike; the flag is what tells the
                // two apart.
                iNavigationController.ViewModelLoaded(vm, found);
                return vm;
            }

            /// <summary>
            /// Loading goes through the same reuse lookup as the non-generic overload; a newly
            /// loaded view model is prepared with the parameter.
            /// </summary>
            public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState)
            {
                IMvxViewModel vm = iNavigationController.FindViewModel(request);
                var found = vm != null;
                if (vm == null)
                {
                    // Only this branch receives param, so a reused view model is returned as it
                    // stands, without being prepared again with the new parameter.
                    vm = iBaseLoader.LoadViewModel(request, param, savedState);
                }

                iNavigationController.ViewModelLoaded(vm, found);
                return vm;
            }

            /// <summary>
            /// Skips the reuse lookup and does not call ViewModelLoaded, unlike the load overloads.
            /// </summary>
            public IMvxViewModel ReloadViewModel(IMvxViewModel viewModel, MvxViewModelRequest request, IMvxBundle savedState)
            {
                return iBaseLoader.ReloadViewModel(viewModel, request, savedState);
            }

            public IMvxViewModel ReloadViewModel<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, MvxViewModelRequest request, IMvxBundle savedState)
            {
                return iBaseLoader.ReloadViewModel(viewModel, param, request, savedState);
            }
        }
}
