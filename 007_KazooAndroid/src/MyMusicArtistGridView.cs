/*
 * Provides the My Music artist grid fragment and the contextual action-mode listeners for
 * multi-selection in grids and playlists. The grid fragment wires a scroll listener, a container
 * multi-choice listener and a header action button, and refreshes the adapter when the header's
 * expandable biography toggles. The abstract MultiChoiceModeListener records checked ids and
 * resolves them into media datums through a SnapshotItemsFetcher on the model's watchable thread.
 * It then shows only the menu actions the view model allows and runs the chosen command on the
 * whole selection. PlaylistMultiChoiceModeListener tracks selection by adapter position, cascades
 * album-row checks to the album's tracks, and brackets the mode with the view model's edit mode.
 * In both listeners OnCreateActionMode must run before any checked-state change, because it
 * creates the selection list.
 */
using System;
using System.Linq;
using Android.OS;
using Android.Views;
using Java.Interop;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using Android.Database;
using Android.Widget;
using Android.Support.V4.App;
using Android.Runtime;
using Android.Graphics;
using Kazoo.Core;
using Kazoo.Core.Playlists;
using CyreTro.Os.App;
using Android.Content;
using MvvmCross.Platform.Core;
using Kazoo.Core.ViewModels.Types;
using Android.Media;
using MvvmCross.Droid.Support.V7.RecyclerView;
using Android.Support.V7.Widget;
using System.Collections.Generic;
using KazooAndroid.Controls;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding;
using Android.Views.Animations;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    [Register("uk.co.peldevio.kazoo.MyMusicArtistGridView")]
    public class MyMusicArtistGridView : SuspendableFragment
    {
        /// <summary>
        /// Set through the callback given to Helper.AttachActionModeToHeader, and finished in
        /// OnDestroyView so that a mode started from the header ends with the view.
        /// </summary>
        private ActionMode iActionMode;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Despite its name, this inflated root is the view that OnCreateView returns.
            var ignored = this.BindingInflate(Resource.Layout.album_grid, null);
            var gridView = ignored.FindViewById<MvvmCross.Binding.Droid.Views.MvxGridViewWithHeader>(Resource.Id.album_grid_view);
            gridView.SetOnScrollListener(new Controls.PicassoOnScrollListener(gridView.Context));
            // The 'as' cast yields null for other view model types, and the listener constructor
            // asserts that its view model is not null.
            var viewModel = ViewModel as MyMusicBiographyViewModel;
            gridView.SetMultiChoiceModeListener(new ContainerMultiChoiceModeListener(Activity, viewModel));

            Helper.AttachActionModeToHeader(gridView.HeaderView.FindViewById<Button>(Resource.Id.action), viewModel, ignored, (actionMode) => iActionMode = actionMode);

            // The header may lack the biography layout, hence the null check; each toggle tells
            // the header-aware adapter its data changed so the grid redraws.
            var expandableLayout = gridView.HeaderView.FindViewById<ExpandableLayout>(Resource.Id.bio_layout);
            if (expandableLayout != null)
            {
                expandableLayout.Toggled += delegate
                {
                    ((GridViewWithHeaderAndFooter.HeaderViewGridAdapter)gridView.Adapter).notifyDataSetChanged();
                };
            }

            return ignored;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // The grid is looked up again from View, since no reference to it is kept from
            // OnCreateView.
            var gridView = View.FindViewById<MvvmCross.Binding.Droid.Views.MvxGridViewWithHeader>(Resource.Id.album_grid_view);
            gridView.ChoiceMode = gridView.ChoiceMode;  // Turn off multichoice mode otherwise onDestroyActionMode wasn't being called correctly
            // iActionMode stays null unless the header action has started a mode.
            if (iActionMode != null)
            {
                iActionMode.Finish();
            }
        }
    }

    /// <summary>
    /// Uses the container title strings; each is formatted with the selected count.
    /// </summary>
    public class ContainerMultiChoiceModeListener : MultiChoiceModeListener
    {
        public ContainerMultiChoiceModeListener(Context aContext, IMediaEndpointViewModel aViewModel)
            : base(aContext, aViewModel, aContext.Resources.GetString(Resource.String.ActionModeSubValueContainerTitle), aContext.Resources.GetString(Resource.String.ActionModeSubValueContainerPluralTitle))
        {
        }
    }

    /// <summary>
    /// Same behaviour as the container listener, but with the track title strings.
    /// </summary>
    public class TrackMultiChoiceModeListener : MultiChoiceModeListener
    {
        public TrackMultiChoiceModeListener(Context aContext, IMediaEndpointViewModel aViewModel)
            : base(aContext, aViewModel, aContext.Resources.GetString(Resource.String.ActionModeSubValueTrackTitle), aContext.Resources.GetString(Resource.String.ActionModeSubValueTrackPluralTitle))
        {
        }
    }

    /// <summary>
    /// Subclasses supply only the singular and plural title format strings, which receive the
    /// selection count as their first argument.
    /// </summary>
    public abstract class MultiChoiceModeListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener
    {
        private readonly Context iContext;
        private readonly IMediaEndpointViewModel iViewModel;
        private readonly string iTitleSingle;
        private readonly string iTitleMulti;

        // List of ids which have been selected by the user. This WILL contain duplicates and blanks, since these are not filtered out until filtered datums are 
        // returned from the fetcher. See OnItemCheckedStateChanged.
        private List<long> iSelectedIds;
        /// <summary>
        /// Holds the fetcher's latest result; it is empty until the first fetch completes and is
        /// reset when the mode is destroyed.
        /// </summary>
        private IEnumerable<IMediaDatum> iSelectedDatums;

        /// <summary>
        /// Resolved once from the registered IModel; every fetcher created here runs against this
        /// thread.
        /// </summary>
        private readonly IWatchableThread iThread;
        /// <summary>
        /// At most one fetcher is live at a time; each checked-state change disposes it and
        /// replaces it.
        /// </summary>
        private SnapshotItemsFetcher iCheckedStateItemsFetcher;
        private System.ComponentModel.PropertyChangedEventHandler iPropertyChangedHandler;

        protected MultiChoiceModeListener(Context aContext, IMediaEndpointViewModel aViewModel, string aTitleSingle, string aTitleMulti)
        {
            Do.Assert(aViewModel != null);
            iContext = aContext;
            iViewModel = aViewModel;
            iTitleSingle = aTitleSingle;
            iTitleMulti = aTitleMulti;
            // Requires IModel to be registered with Mvx before any listener is constructed.
            iThread = Mvx.Resolve<IModel>().WatchableThread;
            iSelectedDatums = Enumerable.Empty<IMediaDatum>();
        }

        /// <summary>
        /// Updates the id list, then refetches datums for the whole list rather than for the one
        /// changed id. For example, checking ids 4 and 9 and then unchecking 4 leaves [9]; the new
        /// fetcher is asked for [9], and its callback sets the datums, the menu and the title.
        /// </summary>
        public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
        {
            // iSelectedIds is created in OnCreateActionMode, so this method relies on that call
            // having run first; List.Remove drops only the first matching id.
            if (@checked)
                iSelectedIds.Add(id);
            else
                iSelectedIds.Remove(id);

            // Disposing the previous fetcher before starting a new one means only the newest
            // selection's result updates the mode.
            if (iCheckedStateItemsFetcher != null)
                iCheckedStateItemsFetcher.Dispose();

            // Filter the selected IDs into the actual datums we need. This can show the selected items a few millisecond late, but will protect
            // against the user scrolling off screen and losing track of which items he/she has selected.
            iCheckedStateItemsFetcher = new SnapshotItemsFetcher(iThread, iViewModel, iSelectedIds.Select(i => (uint)i).ToArray(), datums =>
            {
                // Each fetched element is a tuple whose Item2 is the datum; Select is lazy, so the
                // Count calls and later ToList calls enumerate the fetched sequence again.
                iSelectedDatums = datums.Select(d => d.Item2);
                ShowAvailableActions(mode);


                // More than one datum uses the plural title; one or zero uses the singular title,
                // formatted with the count.
                if (iSelectedDatums.Count() > 1)
                {
                    mode.Title = string.Format(iTitleMulti, iSelectedDatums.Count());
                }
                else
                {
                    mode.Title = string.Format(iTitleSingle, iSelectedDatums.Count());
                }
            });
        }

        /// <summary>
        /// Works on a list snapshot of the current datums; with none selected nothing runs and
        /// false is returned. Each handled item passes the whole list to its command and finishes
        /// the mode, except Information and Pin, which use only the first datum. Unknown ids return
        /// false.
        /// </summary>
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            List<IMediaDatum> selectedDatums = iSelectedDatums.ToList();

            if (selectedDatums.Count > 0)
            {
                switch (item.ItemId)
                {
                    case Resource.Id.my_music_action_play_now:
                        iViewModel.CommandPlayNow.Execute(selectedDatums);
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_play_next:
                        iViewModel.CommandPlayNext.Execute(selectedDatums);
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_play_later:
                        iViewModel.CommandPlayLater.Execute(selectedDatums);
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_add_to_playlist:
                        iViewModel.CommandAddto.Execute(selectedDatums);
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_favourite:
                        iViewModel.CommandFavourite.Execute(selectedDatums);
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_remove_favourite:
                        iViewModel.CommandUnFavourite.Execute(selectedDatums);
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_information:
                        iViewModel.CommandInformation.Execute(selectedDatums.First());
                        mode.Finish();
                        return true;
                    case Resource.Id.my_music_action_pin:
                        iViewModel.CommandPin.Execute(selectedDatums.First());
                        mode.Finish();
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Inflates the contextual menu, re-evaluates action visibility whenever the view model
        /// raises InsertAvailable, and starts a fresh id list for this mode.
        /// </summary>
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.my_music_contextual_menu, menu);

            // The handler is kept in a field so OnDestroyActionMode can unsubscribe this exact
            // delegate.
            iPropertyChangedHandler = delegate(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                if (e.PropertyName == "InsertAvailable")
                {
                    ShowAvailableActions(mode);
                }
            };
            iViewModel.PropertyChanged += iPropertyChangedHandler;
            iSelectedIds = new List<long>();
            return true;
        }

        /// <summary>
        /// Undoes OnCreateActionMode and the fetch state: unsubscribes, disposes any fetcher, and
        /// clears the ids and datums so a later mode starts empty.
        /// </summary>
        public void OnDestroyActionMode(ActionMode mode)
        {
            if (iPropertyChangedHandler != null)
            {
                iViewModel.PropertyChanged -= iPropertyChangedHandler;
                iPropertyChangedHandler = null;
            }

            if (iCheckedStateItemsFetcher != null)
            {
                iCheckedStateItemsFetcher.Dispose();
                iCheckedStateItemsFetcher = null;
            }

            iSelectedIds = null;
            iSelectedDatums = Enumerable.Empty<IMediaDatum>();
        }

        /// <summary>
        /// Returns true without touching the menu; visibility is set in ShowAvailableActions.
        /// </summary>
        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }

        /// <summary>
        /// Asks the view model which actions apply to the current datums and shows each menu item
        /// only if its action is present. The single Information item is shown when any of the four
        /// information actions is present.
        /// </summary>
        private void ShowAvailableActions(ActionMode mode)
        {
            IList<EActions> availableActions = iViewModel.AvailableActions(iSelectedDatums.ToList());
            mode.Menu.FindItem(Resource.Id.my_music_action_play_now).SetVisible(availableActions.Contains(EActions.EA_PlayNow));
            mode.Menu.FindItem(Resource.Id.my_music_action_play_next).SetVisible(availableActions.Contains(EActions.EA_PlayNext));
            mode.Menu.FindItem(Resource.Id.my_music_action_play_later).SetVisible(availableActions.Contains(EActions.EA_PlayLater));
            mode.Menu.FindItem(Resource.Id.my_music_action_add_to_playlist).SetVisible(availableActions.Contains(EActions.EA_AddTo));
            mode.Menu.FindItem(Resource.Id.my_music_action_favourite).SetVisible(availableActions.Contains(EActions.EA_Favourite));
            mode.Menu.FindItem(Resource.Id.my_music_action_remove_favourite).SetVisible(availableActions.Contains(EActions.EA_UnFavourite));
            mode.Menu.FindItem(Resource.Id.my_music_action_pin).SetVisible(availableActions.Contains(EActions.EA_PinItem));
            mode.Menu.FindItem(Resource.Id.my_music_action_information).SetVisible(availableActions.Contains(EActions.EA_ContainerInformation)
                || availableActions.Contains(EActions.EA_AlbumInformation)
                || availableActions.Contains(EActions.EA_PlaylistInformation)
                || availableActions.Contains(EActions.EA_TrackInformation));
        }

        /// <summary>
        /// Runs base disposal first, then releases any live fetcher when this Java-peer object is
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (iCheckedStateItemsFetcher != null)
            {
                iCheckedStateItemsFetcher.Dispose();
                iCheckedStateItemsFetcher = null;
            }
        }
    }

    /// <summary>
    /// Tracks playlist selection by adapter position. iSelectedItems holds only non-album rows;
    /// checking an album row checks the track rows that follow it instead.
    /// </summary>
    public class PlaylistMultiChoiceModeListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener
    {
        private readonly Context iContext;
        private readonly PlaylistViewModel iViewModel;
        private readonly AlbumGroupListAdapter iAdapter;
        /// <summary>
        /// Holds adapter positions; it is null outside an action mode.
        /// </summary>
        private List<int> iSelectedItems;
        private MvvmCross.Binding.Droid.Views.MvxListView iListView;

        public PlaylistMultiChoiceModeListener(Context aContext, PlaylistViewModel aViewModel, AlbumGroupListAdapter aAdapter, MvxListView aListView)
        {
            iContext = aContext;
            iViewModel = aViewModel;
            iAdapter = aAdapter;
            iListView = aListView;
        }

        /// <summary>
        /// Calling SetItemChecked on a track row in multi-choice modal mode re-enters this method
        /// for that row, which then adds or removes its position. For example, checking an album at
        /// position 3 with TrackCount 2 checks rows 4 and 5, and each re-entry adds 4 and 5 to the
        /// list.
        /// </summary>
        public void OnItemCheckedStateChanged(ActionMode mode, int position, long id, bool @checked)
        {
            if (@checked)
            {
                iAdapter.SetSelected(position, true);
                var item = iAdapter.Items[position];
                if (item is IPlaylistAlbum)
                {
                    IPlaylistAlbum playlistAlbum = (IPlaylistAlbum)item;
                    for (int i = 0; i < playlistAlbum.TrackCount; i++)
                    {
                        int itemPosition = position + 1 + i;
                        // Tracks already in the list are skipped, so they are not checked twice.
                        if (iSelectedItems != null && iSelectedItems.IndexOf(itemPosition) == -1)
                        {
                            this.iListView.SetItemChecked(itemPosition, true);
                            iAdapter.SetSelected(itemPosition, true);
                        }
                    }
                }
                else
                {
                    // Only add items which aren't headings
                    iSelectedItems.Add(position);
                }
            }
            else
            {
                iAdapter.SetSelected(position, false);
                var item = iAdapter.Items[position];
                if (item is IPlaylistAlbum)
                {
                    IPlaylistAlbum playlistAlbum = (IPlaylistAlbum)item;
                    for (int i = 0; i < playlistAlbum.TrackCount; i++)
                    {
                        int itemPosition = position + 1 + i;
                        // Only tracks currently in the list are unchecked; the re-entered call for
                        // each removes its position.
                        if (iSelectedItems != null && iSelectedItems.IndexOf(itemPosition) > -1)
                        {
                            iAdapter.SetSelected(itemPosition, false);
                            this.iListView.SetItemChecked(itemPosition, false);
                        }
                    }
                }
                else
                {
                    // Only remove items which aren't headings
                    iSelectedItems.Remove(position);
                }
            }

            // Information is offered only when exactly one track is selected; counts above one use
            // the plural title.
            if (iSelectedItems != null)
            {
                mode.Menu.FindItem(Resource.Id.playlist_information).SetVisible(iSelectedItems.Count == 1);
                if (iSelectedItems.Count > 1)
                {
                    mode.Title = string.Format(iContext.Resources.GetString(Resource.String.ActionModeSubValueTrackPluralTitle), iSelectedItems.Count);
                }
                else
                {
                    mode.Title = string.Format(iContext.Resources.GetString(Resource.String.ActionModeSubValueTrackTitle), iSelectedItems.Count);
                }
            }
        }

        /// <summary>
        /// Remove maps each selected position to its IPlaylistItem and deletes only if there is at
        /// least one. Information shows the first selected track and unchecks it before the mode
        /// finishes.
        /// </summary>
        public bool OnActionItemClicked(ActionMode mode, IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.playlist_remove:
                    var selectedItems = new List<IPlaylistItem>();
                    foreach (int sel in iSelectedItems)
                    {
                        selectedItems.Add((IPlaylistItem)iAdapter.Items[sel]);
                    }
                    if (selectedItems.Any())
                    {
                        iViewModel.CommandDelete.Execute(selectedItems);
                    }
                    mode.Finish();
                    return true;
                case Resource.Id.playlist_information:
                    if (iSelectedItems.Any())
                    {
                        iViewModel.CommandTrackInformation.Execute(iAdapter.Items[iSelectedItems.First()] as IPlaylistItem);
                        // First is called only inside the Any check.
                        this.iListView.SetItemChecked(iSelectedItems.First(), false);
                    }
                    mode.Finish();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Edit mode starts here and stops in OnDestroyActionMode, so the two calls always pair
        /// within one mode.
        /// </summary>
        public bool OnCreateActionMode(ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate(Resource.Menu.playlist_contextual_menu, menu);
            iSelectedItems = new List<int>();
            iViewModel.StartEditMode();
            return true;
        }

        /// <summary>
        /// Clears the adapter's Selected collection, not only the listener's list.
        /// </summary>
        public void OnDestroyActionMode(ActionMode mode)
        {
            iSelectedItems = null;
            iAdapter.Selected.Clear();
            iViewModel.StopEditMode();
        }

        public bool OnPrepareActionMode(ActionMode mode, IMenu menu)
        {
            return true;
        }
    }
}
