using Kazoo.Core.Models;
using MvvmCross.Platform;
using CyreTro.Os.App;
using System;
using System.Linq;

namespace Kazoo.Core.Helpers
{
    /// <summary>
    /// Provides extension methods to <see cref="ViewStateEntry"/>. See also <see cref="ViewModelLogic"/>
    /// for the extension methods that back these methods.
    /// </summary>
    public static class ViewStateLogic
    {
        /// <summary>
        /// The mapping is created once per process and is used by every GetVMType call.
        /// </summary>
        static ViewStateLogic()
        {
            ViewModelTypeMapping = new ViewModelTypeMapping();
        }

        private static IViewModelTypeMapping ViewModelTypeMapping { get; set; }

        /// <summary>
        /// Determines whether [the specified aEntry] should occupy the split pane view of the view state.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aEntry is a split pane view; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSplitPaneView(this ViewStateEntry aEntry)
        {
            return IsSplitPaneLeftView(aEntry) || IsSplitPaneRightView(aEntry);
        }

        /// <summary>
        /// Determines whether [the specified aEntry] should occupy the left hand view of the split pane.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aEntry is a split pane left view; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSplitPaneLeftView(this ViewStateEntry aEntry)
        {
            if (aEntry != null)
            {
                // The parameter metadata may be null; IsExpandable receives it as is.
                IMediaDatum item = aEntry.Parameters.ExtractParameterMetadata();

                // A media endpoint goes left only when its item is expandable, while any tab view
                // model goes left regardless of metadata.
                return (aEntry.IsMediaEndpointViewModel() && Mvx.Resolve<IModel>().TagManager.IsExpandable(item)) ||
                       aEntry.IsTabViewModel();
            }
            return false;
        }

        /// <summary>
        /// Determines whether [the specified aEntry] should occupy the right hand view of the split pane.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aEntry is a split pane right view; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSplitPaneRightView(this ViewStateEntry aEntry)
        {
            if (aEntry != null)
            {
                IMediaDatum item = aEntry.Parameters.ExtractParameterMetadata();
                var navParams = aEntry.Parameters as IMediaEndpointNavigationParameters;
                // The TuneIn endpoint is identified by this exact id, and it is kept out of the
                // tracks-tab rule below.
                var isTuneInEndpoint = navParams != null && navParams.MediaEndpointId == "tunein";
                ITagManager tagManager = Mvx.Resolve<IModel>().TagManager;

                // A Qobuz artist browse never goes in the right pane, even if a later rule would
                // place it there.
                var isQobuzBrowsingArtist = tagManager.IsQobuzBrowseArtist(item);
                if (isQobuzBrowsingArtist)
                {
                    return false;
                }

                // The middle clause is true only when the item has a type that filters to exactly
                // two entries and the entry is not an info view.
                return aEntry.IsBlankViewModel() || aEntry.IsEditPlaylistViewModel() ||
                    !(item == null || item.Type == null || item.GetFilteredType(tagManager).Count() != 2 || aEntry.IsInfoViewModel()) ||
                    (!isTuneInEndpoint && Mvx.Resolve<IModel>().TagManager.IsTracksTab(item));
            }
            return false;
        }

        /// <summary>
        /// Determines whether [the specified aEntry] view model is a child of the search result tab.
        /// This is important because the child of search should be rendered without the back button in the
        /// umbrella <see cref="Kazoo.Core.Pages.MediaEndpointSearchResultsPage"/>
        /// </summary>
        public static bool IsDirectSearchChild(this ViewStateEntry aEntry)
        {
            return (aEntry != null && GetVMType(aEntry).IsDirectSearchChild());
        }

        /// <summary>
        /// Determines whether [the specified aRootEntry] has a search view model as the active child.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aRootEntry is search visible; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        /// While this isn't used in any of the extension methods listed, it provides an easy way to check for UI convenience
        /// purposes as it removes discrimination between normal search route and the merged media endpoint route.
        /// </remarks>
        public static bool IsSearchVisible(this ViewStateEntry aRootEntry)
        {
            // The active child must be exactly SearchViewModel; the merged media endpoint search
            // route is not detected here.
            return aRootEntry != null && aRootEntry.ActiveChild != null && aRootEntry.ActiveChild.IsSearchViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry is assignable to IModalViewModel.
        /// Used to identify open-ended modal dialogs.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> type is derived from IModelViewModel; otherwise, <c>false</c>.</returns>
        public static bool IsModalViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsModalViewModel();
        }

        /// <summary>
        /// Determines whether the specified aChild entry should persist its view state back to its parent view state entry.
        /// </summary>
        public static bool ShouldPersistViewStateInParent(this ViewStateEntry aChild)
        {
            // aChild is not null-checked here, but every called check returns false for null.
            return aChild.IsMediaEndpointViewModel() || aChild.IsBrowsableTileRoot() || aChild.IsTabViewModel() || aChild.IsKazooViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry is assignable to IMediaEndpointViewModel.
        /// </summary>
        public static bool IsMediaEndpointViewModel(this ViewStateEntry aEntry)
        {
            return (aEntry != null && GetVMType(aEntry).IsMediaEndpointViewModel());
        }

        /// <summary>
        /// Determines whether the specified aEntry is a SearchViewModel or is a browsable tile root.
        /// Used to query of the view state entry type is a view type that can serve as a root for browsing - in Kazoo, these serve only from
        /// the tile selector hosting context.
        /// </summary>
        /// <returns><c>true</c> if the entry is a search entry or a browsable tile root; otherwise, <c>false</c>.</returns>
        /// <remarks>
        /// To determine if <paramref name="aEntry"/> is a root that is browsable, use this method. It includes use of <see cref="IsBrowsableTileRoot"/>
        /// to determine the validity of the <paramref name="aEntry"/> view type.
        /// </remarks>
        public static bool IsBrowsableRoot(this ViewStateEntry aEntry)
        {
            // Search is a browsable root wherever it sits, but a tile root type counts only under
            // KazooViewModel.
            return IsSearchViewModel(aEntry) || IsBrowsableTileRoot(aEntry);
        }

        /// <summary>
        /// Determines whether the view model specified by entry is one of:
        /// <see cref="BusyViewModel"/>
        /// <see cref="NoTileSelectedViewModel"/>
        /// <see cref="ErrorViewModel"/>
        /// <see cref="LoginViewModel"/>
        /// <see cref="UnsupportedViewModel"/>
        /// <see cref="DisabledViewModel"/>
        /// used only at the root hosting context.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the view model specified entry is one of the view models in the description; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNonBrowsableRootView(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsNonBrowsableRootView();
        }

        /// <summary>
        /// Determines whether the view model specified by entry is a <see cref="BusyViewModel"/>
        /// </summary>
        /// <param name="aEntry">The entry.</param>
        /// <returns>
        ///   <c>true</c> if the view model is a <see cref="BusyViewModel"/>; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsBusyViewModel(this ViewStateEntry aEntry)
        {
            // Unlike most checks here, this uses assignability, so subclasses of BusyViewModel
            // also match.
            return (aEntry != null && typeof(BusyViewModel).IsAssignableFrom(aEntry.GetVMType()));
        }

        /// <summary>
        /// Determines whether the view model specified by entry is a <see cref="NoTileSelectedViewModel"/>
        /// </summary>
        /// <param name="aEntry">The entry.</param>
        /// <returns>
        ///   <c>true</c> if the view model is a <see cref="NoTileSelectedViewModel"/>; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNoTileSelectedViewModel(this ViewStateEntry aEntry)
        {
            // Also uses assignability, unlike the exact match in
            // ViewModelLogic.IsNoTileSelectedViewModel.
            return (aEntry != null && typeof(NoTileSelectedViewModel).IsAssignableFrom(aEntry.GetVMType()));
        }

        /// <summary>
        /// Determines whether the specified aEntry is a <see cref="SearchViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> type is a search entry representing the User Interface; otherwise, <c>false</c>.</returns>
        public static bool IsSearchViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsSearchViewModel();
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="SettingsTabbedViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> entry represents the settings; otherwise, <c>false</c>.</returns>
        public static bool IsSettingsViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsSettingsViewModel();
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="MyMusicSearchTabbedViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> entry represents the my music html search tabs; otherwise, <c>false</c>.</returns>
        public static bool IsSearchTabsViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsSearchTabsViewModel();
        }

        /// <summary>
        /// Determines whether the specified aVmType is a <see cref="ITabbedViewModel"/> - that is, a view model that can host tabs.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> entry represents a tab host; otherwise, <c>false</c>.</returns>
        public static bool IsTabsHostViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsTabsHostViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry is assignable to <see cref="ITabViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> type is derived from ITabViewModel; otherwise, <c>false</c>.</returns>
        public static bool IsTabViewModel(this ViewStateEntry aEntry)
        {
            return (aEntry != null && GetVMType(aEntry).IsTabViewModel());
        }

        /// <summary>
        /// Determines whether [the specified aEntry] is a hosted search result tab - this is important because
        /// this tab needs to remain hosted rather than be kickstarted.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if [the specified aEntry]'s view model type is a search result tab; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSearchResultTab(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsSearchResultTab();
        }

        /// <summary>
        /// Determines whether the specified aEntry is <see cref="KazooViewModel"/>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aEntry is a kazoo view model; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsKazooViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsKazooViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry is <see cref="MyPlaylistsListViewModel"/>.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aEntry is a root of the playlist view; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsPlaylistsRoot(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsPlaylistsRoot();
        }

        /// <summary>
        /// Determines whether the specified aEntry is a root viewmodel assignable to IBrowsableRootTileType
        /// and positioned at parent = <see cref="KazooViewModel"/>. A useful method for determining if a view type is
        /// a suitable tile root.
        /// </summary>
        /// <returns><c>true</c> if the root entry is a view model assigned IBrowseaseRootTileType and has <see cref="KazooViewModel"/> as the parent; otherwise, <c>false</c>.</returns>
        public static bool IsBrowsableTileRoot(this ViewStateEntry aEntry)
        {
            // The parent must be the KazooViewModel entry; the same view model type under any
            // other parent is not a tile root.
            return aEntry != null && IsKazooViewModel(aEntry.Parent) && GetVMType(aEntry).IsBrowsableTileRootType();
        }

        /// <summary>
        /// Determines whether the specified aEntry is a <see cref="BlankViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> type is a <see cref="BlankViewModel"/> entry; otherwise, <c>false</c>.</returns>
        public static bool IsBlankViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsBlankViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry is a <see cref="ContainerInformationViewModel"/> or a
        /// <see cref="TrackInformationViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> type is an info entry; otherwise, <c>false</c>.</returns>
        public static bool IsInfoViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsInfoViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry is a <see cref="EditPlaylistViewModel"/>.
        /// </summary>
        /// <returns><c>true</c> when <paramref name="aEntry"/> type is an editplaylist type; otherwise, <c>false</c>.</returns>
        public static bool IsEditPlaylistViewModel(this ViewStateEntry aEntry)
        {
            return aEntry != null && GetVMType(aEntry).IsEditPlaylistViewModel();
        }

        /// <summary>
        /// Determines whether the specified aEntry supports multiple children.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if the specified aEntry suports multiple children; otherwise, <c>false</c>.
        /// </returns>
        public static bool SupportsMultipleChildren(this ViewStateEntry aEntry)
        {
            // Only the root KazooViewModel and tab hosts may have more than one child.
            return aEntry != null && (aEntry.IsKazooViewModel() || aEntry.IsTabsHostViewModel());
        }

        /// <summary>
        /// Gets the type of the view model of the specified aEntry.
        /// </summary>
        /// <returns>The <see cref="Type"/> of the view model in aEntry.</returns>
        public static Type GetVMType(this ViewStateEntry aEntry)
        {
            // Requires a non-null entry; every caller in this class checks null first.
            return ViewModelTypeMapping.GetType(aEntry.ViewModelType);
        }
    }
}
