using System;
using System.Linq;
using CyreTro.Os.App;

namespace Kazoo.Core.Helpers
{
    /// <summary>
    /// Provides some extension methods to classes derived from System.Type or as statics. See also
    /// <see cref="ViewStateLogic"/>.
    /// </summary>
    public static class ViewModelLogic
    {
        /// <summary>
        /// Determines whether the specified aVmType is assignable to ITabViewModel.
        /// </summary>
        /// <param name="aVmType">Type of the a vm.</param>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is derived from ITabViewModel; otherwise, <c>false</c>.</returns>
        public static bool IsTabViewModel(this Type aVmType)
        {
            // MyPlaylistsListViewModel is excluded even when it implements ITabViewModel, so it is
            // treated as a tile root instead of a tab.
            return ((aVmType != null) &&
                (typeof(ViewModels.Types.ITabViewModel).IsAssignableFrom(aVmType) && !(aVmType == typeof(MyPlaylistsListViewModel))));
        }

        /// <summary>
        /// Determines whether [the specified aVmType] view model is a child of the search result tab.
        /// This is important because the child of search should be rendered without the back button in the
        /// umbrella <see cref="Kazoo.Core.Pages.MediaEndpointSearchResultsPage"/>
        /// </summary>
        public static bool IsDirectSearchChild(this Type aVmType)
        {
            // Only the first comparison is guarded by the null check; a null type falls through to
            // the later comparisons, which are false for null, and IsSearchTabsViewModel also
            // checks null, so null still yields false.
            return ((aVmType != null) && (aVmType == typeof(NoSearchViewModel))) ||
                (aVmType == typeof(NoSearchResultsViewModel)) ||
                (aVmType.IsSearchTabsViewModel()) ||
                (aVmType == typeof(MyMusicSearchViewModel)) ||
                (aVmType == typeof(SearchUnavailableViewModel));
        }

        /// <summary>
        /// Determines whether the specified aVmType is assignable to IModelViewModel.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is derived from IModelViewModel; otherwise, <c>false</c>.</returns>
        public static bool IsModalViewModel(this Type aVmType)
        {
            return ((aVmType != null) && typeof(ViewModels.Types.IModalViewModel).IsAssignableFrom(aVmType));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a view model type that should be hosted
        /// at a tile root in Kazoo.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is derived from one the suitable types; otherwise, <c>false</c>.</returns>
        public static bool IsBrowsableTileRootType(this Type aVmType)
        {
            // Assignability checks, so any subclass of these types also qualifies as a tile root;
            // the other checks in this class mostly use exact type equality.
            return ((aVmType != null) &&
                (typeof(QobuzViewModel).IsAssignableFrom(aVmType) ||
                 typeof(TidalViewModel).IsAssignableFrom(aVmType) ||
                 typeof(LorvoNorViewModel).IsAssignableFrom(aVmType) ||
                 typeof(MyPlaylistsListViewModel).IsAssignableFrom(aVmType) ||
                 typeof(RadioViewModel).IsAssignableFrom(aVmType) ||
                 typeof(InputsViewModel).IsAssignableFrom(aVmType) ||
                 typeof(IMediaEndpointViewModel).IsAssignableFrom(aVmType) ||
                 typeof(MyMusicTabbedViewModel).IsAssignableFrom(aVmType) ||
                 typeof(Pins.ViewModels.PinsViewModel).IsAssignableFrom(aVmType)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a view model type that should be hosted
        /// in the footer of Kazoo.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is one the suitable types; otherwise, <c>false</c>.</returns>
        public static bool IsFooterViewModel(this Type aVmType)
        {
            // Exact type equality: a subclass of any footer type is not treated as a footer.
            return ((aVmType != null) &&
                ((aVmType == typeof(NowPlayingFooterViewModel)) ||
                (aVmType == typeof(TransportControlsFooterViewModel)) ||
                (aVmType == typeof(VolumeControlFooterViewModel)) ||
                (aVmType == typeof(TransportControlsFullscreenViewModel)) ||
                (aVmType == typeof(VolumeControlFullscreenViewModel))));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="BusyViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is type <see cref="BusyViewModel"/>; otherwise, <c>false</c>.</returns>
        public static bool IsBusyViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(BusyViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="NoTileSelectedViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is type <see cref="NoTileSelectedViewModel"/>; otherwise, <c>false</c>.</returns>
        public static bool IsNoTileSelectedViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(NoTileSelectedViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="ErrorViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is type <see cref="ErrorViewModel"/>; otherwise, <c>false</c>.</returns>
        public static bool IsErrorViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(ErrorViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="LoginViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is type <see cref="LoginViewModel"/>; otherwise, <c>false</c>.</returns>
        public static bool IsLoginViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(LoginViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="UnsupportedViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is type <see cref="UnsupportedViewModel"/>; otherwise, <c>false</c>.</returns>
        public static bool IsUnsupportedViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(UnsupportedViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="DisabledViewModel"/>.
        /// </summary>
        public static bool IsDisabledViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(DisabledViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="SearchViewModel"/>.
        /// </summary>
        public static bool IsSearchViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(SearchViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="SettingsTabbedViewModel"/>.
        /// </summary>
        public static bool IsSettingsViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(SettingsTabbedViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="MyMusicSearchTabbedViewModel"/>.
        /// </summary>
        public static bool IsSearchTabsViewModel(this Type aVmType)
        {
            // Assignability rather than equality, so derived search tab hosts are included.
            return ((aVmType != null) && typeof(MyMusicSearchTabbedViewModel).IsAssignableFrom(aVmType));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="ITabbedViewModel"/> - that is, a view model that can host tabs.
        /// </summary>
        public static bool IsTabsHostViewModel(this Type aVmType)
        {
            return ((aVmType != null) &&
                    typeof(ViewModels.Types.ITabbedViewModel).IsAssignableFrom(aVmType));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="KazooViewModel"/>.
        /// </summary>
        public static bool IsKazooViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(KazooViewModel)));
        }

        /// <summary>
        /// Determines whether [the specified aVmType] is <see cref="MyPlaylistsListViewModel"/>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aVmType is my playlists; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPlaylistsRoot(this Type aVmType)
        {
            // No null check is needed because comparing null with a type is simply false.
            return (aVmType == typeof(MyPlaylistsListViewModel));
        }

        /// <summary>
        /// Determines whether [the specified aVmType] is <see cref="MyMusicSearchViewModel"/>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aVmType is my search result; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSearchResultTab(this Type aVmType)
        {
            return (aVmType == typeof(MyMusicSearchViewModel));
        }

        /// <summary>
        /// Determines whether [the specified aVmType] is <see cref="IMediaEndpointViewModel"/>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aVmType is media endpoint; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsMediaEndpointViewModel(this Type aVmType)
        {
            return (aVmType != null) && typeof(IMediaEndpointViewModel).IsAssignableFrom(aVmType);
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="BlankViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is type <see cref="BlankViewModel"/>; otherwise, <c>false</c>.</returns>
        public static bool IsBlankViewModel(this Type aVmType)
        {
            return ((aVmType != null) && (aVmType == typeof(BlankViewModel)));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="ContainerInformationViewModel"/> or a
        /// <see cref="TrackInformationViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is an info type; otherwise, <c>false</c>.</returns>
        public static bool IsInfoViewModel(this Type aVmType)
        {
            return aVmType != null && (aVmType == typeof(ContainerInformationViewModel) || aVmType == typeof(TrackInformationViewModel));
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="EditPlaylistViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aVmType"/> type is an edit playlist type; otherwise, <c>false</c>.</returns>
        public static bool IsEditPlaylistViewModel(this Type aVmType)
        {
            return aVmType != null && aVmType == typeof(Playlists.EditPlaylistViewModel);
        }

        /// <summary>
        /// Determines whether the view model specified is one of:
        /// <see cref="BusyViewModel"/>
        /// <see cref="NoTileSelectedViewModel"/>
        /// <see cref="ErrorViewModel"/>
        /// <see cref="LoginViewModel"/>
        /// <see cref="UnsupportedViewModel"/>
        /// <see cref="DisabledViewModel"/>
        /// used only at the root hosting context.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the view model specified is one of the view models in the description; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNonBrowsableRootView(this Type aVmType)
        {
            // Each check handles null itself, so a null type returns false.
            return aVmType.IsBusyViewModel() || aVmType.IsNoTileSelectedViewModel() || aVmType.IsErrorViewModel() || aVmType.IsLoginViewModel() || aVmType.IsUnsupportedViewModel() || aVmType.IsDisabledViewModel();
        }
    }
}
