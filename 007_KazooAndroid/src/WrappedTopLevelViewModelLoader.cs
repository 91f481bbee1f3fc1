/*
 * View-model loader that wraps another loader to build three top-level wrapper view models.
 * kWrappedTypes maps each inner view model type to its wrapper type and a factory. A request for a
 * wrapper type is resolved by finding the inner view model in the navigation controller and
 * passing it to the factory. Every other request, and every reload, goes to the inner loader
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core;
using Kazoo.Core.Controllers;
using Kazoo.Core.Models;
using MvvmCross.Core.ViewModels;
using Tuple = System.Tuple<System.Type, System.Func<Kazoo.Core.IMediaEndpointViewModel, MvvmCross.Core.ViewModels.IMvxViewModel>>;

namespace KazooAndroid
{
    public class WrappedTopLevelViewModelLoader : IMvxViewModelLoader
    {
        public WrappedTopLevelViewModelLoader(IMvxViewModelLoader aLoader, INavigationController aNavigationController)
        {
            iLoader = aLoader;
            iNavigationController = aNavigationController;
        }

        /// <summary>
        /// Part of a wrapper request's navigation id; LoadViewModel strips it to find the inner
        /// view model's entry.
        /// </summary>
        public static string kWrappedParametersSuffix = "_WrappedTopLevel_";

        private static readonly Dictionary<Type, Tuple> kWrappedTypes =
            new Dictionary<Type, Tuple>()
            {
                { typeof(MyMusicListViewModel), new Tuple(typeof(MyMusicListTopLevelContentViewModel), (aVM) => { return new MyMusicListTopLevelContentViewModel(aVM); }) },
                { typeof(MyPlaylistsListViewModel), new Tuple(typeof(MyPlaylistsListTopLevelContentViewModel), (aVM) => { return new MyPlaylistsListTopLevelContentViewModel(aVM); }) },
                { typeof(MyMusicSearchViewModel), new Tuple(typeof(SearchTopLevelContentViewModel), (aVM) => { return new SearchTopLevelContentViewModel(aVM); }) }
            };

        /// <summary>
        /// Keyed by the inner type; any type with no wrapper gives null.
        /// </summary>
        public static Type GetWrappedViewModelType(Type aRequestType)
        {
            if(kWrappedTypes.ContainsKey(aRequestType))
            {
                return kWrappedTypes[aRequestType].Item1;
            }

            return null;
        }

        public IMvxViewModel LoadViewModel(MvxViewModelRequest aRequest, IMvxBundle aSavedState)
        {
            // Searches the values by wrapper type. With no match, SingleOrDefault yields a default
            // pair whose Value is null, the case tested below.
            var wrappedType = kWrappedTypes.SingleOrDefault(t => t.Value.Item1 == aRequest.ViewModelType);
            if (wrappedType.Value != null)
            {
                var parameters = Kazoo.Core.Helpers.NavigationHelper.ExtractNavigationParameters<NavigationParameters>(aRequest);
                // Example: id "mymusic_WrappedTopLevel_" becomes "mymusic", and the entry under
                // that id supplies the view model. Replace removes every occurrence of the suffix.
                // The cast gives null if that view model is not an IMediaEndpointViewModel.
                var vm = iNavigationController.FindEntry(parameters.Id.Replace(kWrappedParametersSuffix, "")).ViewModel as IMediaEndpointViewModel;
                return wrappedType.Value.Item2.Invoke(vm);
            }

            return iLoader.LoadViewModel(aRequest, aSavedState);
        }

        public IMvxViewModel ReloadViewModel(IMvxViewModel viewModel, MvxViewModelRequest request, IMvxBundle savedState)
        {
            // Reloads are never wrapped, even for wrapper types.
            return iLoader.ReloadViewModel(viewModel, request, savedState);
        }

        /// <summary>
        /// The parameter is ignored for wrapper requests; every other request passes it on to the
        /// inner loader.
        /// </summary>
        public IMvxViewModel LoadViewModel<TParameter>(MvxViewModelRequest request, TParameter param, IMvxBundle savedState)
        {
            // The same wrapper-type test as LoadViewModel.
            if (kWrappedTypes.Values.Any(t => t.Item1 == request.ViewModelType))
            {
                return LoadViewModel(request, savedState);
            }

            return iLoader.LoadViewModel(request, param, savedState);
        }

        public IMvxViewModel ReloadViewModel<TParameter>(IMvxViewModel<TParameter> viewModel, TParameter param, MvxViewModelRequest request, IMvxBundle savedState)
        {
            return iLoader.ReloadViewModel(viewModel, param, request, savedState);
        }

        private readonly IMvxViewModelLoader iLoader;
        private readonly INavigationController iNavigationController;
    }
}
