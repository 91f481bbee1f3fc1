/*
 * Packs navigation parameters into MvvmCross view model requests and unpacks them again, always
 * under the single key "aSerializedNavigationParameters". The extractors pick the target type
 * either from the caller or from the view model's Parameters property. GetTabViewType maps a tab
 * view model to a concrete view model type by tag and endpoint type. The backstack and browse-root
 * checks classify requests through ViewModelLogic.
 */
using System;
using System.Linq;
using System.Reflection;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using CyreTro.Os;
using CyreTro.Os.App;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Platform;

namespace Kazoo.Core.Helpers
{
    public static class NavigationHelper
    {
        /// <summary>
        /// Never throws for bad input: it returns null when the request has no navigable view model
        /// type, has no serialized parameters, or its JSON fails to deserialize, and failures are
        /// logged with the offending JSON.
        /// </summary>
        public static INavigationParameters ExtractNavigationParameters(this MvxViewModelRequest aRequest)
        {
            if (!CanDeserializeParameters(aRequest))
            {
                return null;
            }

            string paramJson;
            if (!aRequest.ParameterValues.TryGetValue("aSerializedNavigationParameters", out paramJson))
            {
                return null;
            }

            try
            {
                // The concrete type comes from the view model, so the same JSON can become a more
                // specific type than NavigationParameters.
                return NavigationParameterSerialization.Deserialize(GetParametersType(aRequest.ViewModelType), paramJson);
            }
            catch (Exception e)
            {
                IModel model = Mvx.Resolve<IModel>();
                if (model != null)
                {
                    model.Log.Write("Error in NavigationController.ExtractNavigationParameters: " + e.Message + ", " + paramJson + " ");
                }
                return null;
            }
        }

        /// <summary>
        /// Skips CanDeserializeParameters, so the request and its ParameterValues must not be null;
        /// a missing key or a failed deserialization yields default(T).
        /// </summary>
        public static T ExtractNavigationParameters<T>(this MvxViewModelRequest aRequest) where T : INavigationParameters
        {
            string paramJson;
            if (!aRequest.ParameterValues.TryGetValue("aSerializedNavigationParameters", out paramJson))
            {
                return default(T);
            }

            try
            {
                return (T) NavigationParameterSerialization.Deserialize(typeof(T), paramJson);
            }
            catch (Exception e)
            {
                IModel model = Mvx.Resolve<IModel>();
                if (model != null)
                {
                    model.Log.Write("Error in NavigationController.ExtractNavigationParameters: " + e.Message + ", " + paramJson + " ");
                }
                return default(T);
            }
        }

        /// <summary>
        /// Takes the first public property named exactly Parameters whose type implements
        /// INavigationParameters: a view model with such a property of type P yields P, one without
        /// falls back to NavigationParameters.
        /// </summary>
        private static Type GetParametersType(Type aType)
        {
            Type paramType = aType
                .GetProperties()
                .Where(p => typeof(INavigationParameters).IsAssignableFrom(p.PropertyType) && p.Name == "Parameters")
                .Select(p => p.PropertyType)
                .FirstOrDefault();
            if (paramType == null)
            {
                paramType = typeof(NavigationParameters);
            }
            return paramType;
        }

        /// <summary>
        /// Only media endpoint parameters carry datum JSON, so any other parameter type, or null,
        /// gives null.
        /// </summary>
        public static IMediaDatum ExtractParameterMetadata(this INavigationParameters aParameters)
        {
            var parameters = aParameters as IMediaEndpointNavigationParameters;
            if (parameters != null)
            {
                // The datum is rebuilt by the model's tag manager, so IModel must be resolvable
                // through Mvx here.
                var tagManager = Mvx.Resolve<IModel>().TagManager;
                return tagManager.DeserializeDatum(parameters.DatumJson);
            }
            return null;
        }

        /// <summary>
        /// The key written here is the one both extractors read, so the two must stay in step.
        /// </summary>
        public static MvxViewModelRequest CreateMvxViewModelRequest(this Type aType, INavigationParameters aParameters)
        {
            var parameterValues = new System.Collections.Generic.Dictionary<string, string>();
            parameterValues["aSerializedNavigationParameters"] = NavigationParameterSerialization.Serialize(aParameters);
            return new MvxViewModelRequest()
            {
                ViewModelType = aType,
                ParameterValues = parameterValues
            };
        }

        public static MvxViewModelRequest CreateMvxViewModelRequest<T>(INavigationParameters aParameters) where T : INavigableViewModel
        {
            var parameterValues = new System.Collections.Generic.Dictionary<string, string>();
            parameterValues["aSerializedNavigationParameters"] = NavigationParameterSerialization.Serialize(aParameters);

            MvxViewModelRequest request = new MvxViewModelRequest();
            request.ViewModelType = typeof(T);
            request.ParameterValues = parameterValues;
            return request;
        }

        /// <summary>
        /// True only when the view model type implements an interface assignable to
        /// INavigableViewModel and the dictionary holds the serialized parameters key; a null
        /// request or type gives false.
        /// </summary>
        public static bool CanDeserializeParameters(MvxViewModelRequest aRequest)
        {
            return aRequest != null
                && aRequest.ViewModelType != null
                && aRequest.ViewModelType.GetInterfaces().Any(i => typeof(INavigableViewModel).IsAssignableFrom(i))
                && aRequest.ParameterValues != null
                && aRequest.ParameterValues.ContainsKey("aSerializedNavigationParameters")
                ;
        }

        /// <summary>
        /// Search tabs are classified first and media endpoint tabs only when that chose nothing;
        /// if neither picks a type the tab's own runtime type is used, and the view finder resolves
        /// whichever type was chosen.
        /// </summary>
        public static Type GetTabViewType(ITabViewModel aTabViewModel, IMvxViewFinder aViewFinder)
        {
            var model = Mvx.Resolve<IModel>();

            Type viewModelType = null;

            var searchModel = aTabViewModel as ISearchTabViewModel;
            if (searchModel != null)
            {
                // In the simple presentation only album and playlist tags get MyMusicViewModel;
                // every other tag gets MyMusicTrackViewModel.
                if (searchModel.PresentationHintSimpleView)
                {
                    if (searchModel.Tag == model.TagManager.Audio.AlbumTitle
                        || searchModel.Tag == model.TagManager.Audio.Album
                        || searchModel.Tag == model.TagManager.Playlist.Playlist)
                    {
                        viewModelType = typeof(MyMusicViewModel);
                    }
                    else
                    {
                        viewModelType = typeof(MyMusicTrackViewModel);
                    }                    
                }
                else
                {
                    // Album and playlist tags go to MyMusicViewModel; title, track, station, show,
                    // and artist on a TuneIn endpoint go to MyMusicTrackViewModel; the rest get
                    // MyMusicListViewModel. For an artist tag, Parameters must be media endpoint
                    // parameters, because the as-cast result is read directly.
                    if (searchModel.Tag == model.TagManager.Audio.AlbumTitle
                        || searchModel.Tag == model.TagManager.Audio.Album
                        || searchModel.Tag == model.TagManager.Playlist.Playlist)
                    {
                        viewModelType = typeof(MyMusicViewModel);
                    }else if(searchModel.Tag == model.TagManager.Audio.Title
                        || searchModel.Tag == model.TagManager.Audio.Track
                        || searchModel.Tag == model.TagManager.Radio.Station
                        || searchModel.Tag == model.TagManager.Radio.Show
                        || (searchModel.Tag == model.TagManager.Audio.Artist 
                            && (searchModel.Parameters as IMediaEndpointNavigationParameters).MediaEndpointType == MediaEndpointType.TuneIn))
                    {

                        viewModelType = typeof(MyMusicTrackViewModel);

                    }
                    else
                    {
                        viewModelType = typeof(MyMusicListViewModel);

                    }

                }
            }

            // A tab implementing both interfaces is settled by the search branch, since this runs
            // only while viewModelType is still null.
            var mediaEndpointTabModel = aTabViewModel as IMediaEndpointTabViewModel;
            if (viewModelType == null && mediaEndpointTabModel != null)
            {

                // Album, podcast and book tags, and the New browse tag on a KazooServer endpoint,
                // get MyMusicViewModel; endpoint types are read only when the browse tag matches.
                if (mediaEndpointTabModel.Tag == model.TagManager.Audio.Album
                || mediaEndpointTabModel.Tag == model.TagManager.Audio.Podcast
                    || mediaEndpointTabModel.Tag == model.TagManager.Audio.Book
                    || (mediaEndpointTabModel.Tag == model.TagManager.Browse.New
                       && (mediaEndpointTabModel.Parameters as IMediaEndpointNavigationParameters).MediaEndpointType == MediaEndpointType.KazooServer))
                    {
                        viewModelType = typeof(MyMusicViewModel);
                    }
                    else if(mediaEndpointTabModel.Tag == model.TagManager.Audio.Tracks
                    || mediaEndpointTabModel.Tag == model.TagManager.Audio.Playlist
                        || (mediaEndpointTabModel.Tag == model.TagManager.Browse.Favourites
                            && (mediaEndpointTabModel.Parameters as IMediaEndpointNavigationParameters).MediaEndpointType == MediaEndpointType.LorvoNor)
                        || (mediaEndpointTabModel.Tag == model.TagManager.Browse.Rising
                            && (mediaEndpointTabModel.Parameters as IMediaEndpointNavigationParameters).MediaEndpointType == MediaEndpointType.KazooServer))
                    {
                        // Tracks and Audio.Playlist tags, favourites on a LorvoNor endpoint, and
                        // Rising on a KazooServer endpoint land here.
                        viewModelType = typeof(MyMusicTrackViewModel);
                    }
                    else if (!(mediaEndpointTabModel.Tag == model.TagManager.Playlist.Playlist))
                    {
                        // Playlist.Playlist is the one tag left unassigned, so it falls back to
                        // the tab's own type below.
                        viewModelType = typeof(MyMusicListViewModel);
                    }
                }

            if (viewModelType == null)
            {
                viewModelType = aTabViewModel.GetType();
            }

            return aViewFinder.GetViewType(viewModelType);

        }
        /// <summary>
        /// Uses the non-generic extractor, so all its null cases also give null metadata.
        /// </summary>
        public static IMediaDatum ExtractRequestMetadata(this MvxViewModelRequest aRequest)
        {
            var parameters = ExtractNavigationParameters(aRequest) as IMediaEndpointNavigationParameters;
            if (parameters != null)
            {
                var tagManager = Mvx.Resolve<IModel>().TagManager;
                return tagManager.DeserializeDatum(parameters.DatumJson);
            }
            return null;
        }

        /// <summary>
        /// Tab and tabbed view models, non-browsable roots, direct search children, browse roots
        /// and footer view models never go on the backstack.
        /// </summary>
        public static bool ShouldAddToBackstack(this MvxViewModelRequest aRequest)
        {
            return aRequest != null
                && aRequest.ViewModelType != null
                && !(typeof(ITabViewModel).IsAssignableFrom(aRequest.ViewModelType))
                && !(typeof(ITabbedViewModel).IsAssignableFrom(aRequest.ViewModelType))
                && !IsNonBrowsableRootView(aRequest)
                && !ViewModelLogic.IsDirectSearchChild(aRequest.ViewModelType)
                && !aRequest.IsBrowseRoot()
                && !ViewModelLogic.IsFooterViewModel(aRequest.ViewModelType)
                ;
        }

        /**
            * Root is defined as a tile page for a streaming service, which contains no details of the playlist etc that is upon that service, e.g.
            * router/kazoo?service=qobuz
            * This is not a browse root:
            * router/kazoo?service=qobuz&datum={}
            */
        public static bool IsBrowseRoot(this MvxViewModelRequest aRequest)
        {
            if (aRequest != null && ViewModelLogic.IsBrowsableTileRootType(aRequest.ViewModelType))
            {
                // Endpoint-backed tile roots count as roots only when no datum JSON was passed,
                // and such requests must carry media endpoint parameters, as the assertion checks;
                // other tile root types are always roots.
                if (typeof(IMediaEndpointViewModel).IsAssignableFrom(aRequest.ViewModelType))
                {
                    var parameters = ExtractNavigationParameters(aRequest) as IMediaEndpointNavigationParameters;
                    Do.Assert(parameters != null);
                    if (String.IsNullOrEmpty(parameters.DatumJson))
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return true;
                }
            }
            return false;
        }

        public static bool IsNonBrowsableRootView(this MvxViewModelRequest aRequest)
        {
            return aRequest != null && ViewModelLogic.IsNonBrowsableRootView(aRequest.ViewModelType);
        }
    }
}
