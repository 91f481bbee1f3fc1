/*
 * Handles multi-select on the edit-playlist list and turns the checked rows into playlist commands
 * on the view model. OnCreateActionMode inflates the menu, starts an empty selection list and
 * subscribes to view model property changes. OnDestroyActionMode undoes all three. While the mode
 * is active, OnItemCheckedStateChanged keeps the adapter's highlight state, the list's checked
 * rows and the selection list in step, then refreshes the menu and title. OnActionItemClicked
 * reads the selected positions back through the view model's Snapshot and the adapter's Items, so
 * these must index the same rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Kazoo.Core;
using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Json;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using LinearLayout = Android.Widget.LinearLayout;
using Java.Lang;
using Android.Graphics;
using Kazoo.Core.Playlists;
using Kazoo.Core.ViewModels.Types;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Plugins.Messenger;
using Debug = System.Diagnostics.Debug;
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class EditPlaylistMultiChoiceModeListener : Java.Lang.Object, AbsListView.IMultiChoiceModeListener
    {
        private readonly Context iContext;
        private readonly EditPlaylistViewModel iViewModel;
        private readonly AlbumGroupListAdapter iAdapter;
        /// <summary>
        /// Positions of checked non-album rows. Null whenever no action mode is active; the null
        /// checks below depend on that.
        /// </summary>
        private List<long> iSelectedItems;
        private MvxListView iListView;
        /// <summary>
        /// Kept so OnDestroyActionMode can remove the exact delegate that OnCreateActionMode added.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler iPropertyChangedHandler;

        public EditPlaylistMultiChoiceModeListener(Context aContext, EditPlaylistViewModel aViewModel, AlbumGroupListAdapter aAdapter, MvxListView aListView)
        {
            iContext = aContext;
            iViewModel = aViewModel;
            iAdapter = aAdapter;
            iListView = aListView;
        }

        /// <summary>
        /// An album row's tracks sit directly after it. For an album at position 3 with TrackCount
        /// 2, rows 4 and 5 are checked or unchecked with it. SetItemChecked on a modal-choice list
        /// calls this method again for each track row, and that nested call's non-album branch adds
        /// or removes the track. Album positions themselves are never stored.
        /// </summary>
        public void OnItemCheckedStateChanged (ActionMode mode, int position, long id, bool @checked)
        {
            if (@checked) {
                iAdapter.SetSelected (position, true);
                var item = iAdapter.Items [position];
                if (item is IPlaylistAlbum) {
                    var album = (IPlaylistAlbum)item;
                    for (int i = 0; i < album.TrackCount; ++i) {
                        var itemIndex = i + 1 + position;
                        // Skips tracks that are already checked, so a track selected earlier is
                        // not checked twice.
                        if (iSelectedItems != null && iSelectedItems.IndexOf (itemIndex) == -1) {
                            iListView.SetItemChecked (itemIndex, true);
                            iAdapter.SetSelected (itemIndex , true);
                        }
                    }
                } else {
                    iSelectedItems.Add (position);
                }
            } else {
                iAdapter.SetSelected (position, false);
                var item = iAdapter.Items [position];
                if (item is IPlaylistAlbum) {
                    var album = (IPlaylistAlbum)item;
                    for (int i = 0; i < album.TrackCount; ++i) {
                        var itemIndex = i + 1 + position;
                        // Only tracks that are currently selected are unchecked. The adapter
                        // highlight is cleared before SetItemChecked triggers the nested call that
                        // removes the track from the list.
                        if (iSelectedItems != null && iSelectedItems.IndexOf (itemIndex) > -1) {
                            iAdapter.SetSelected (itemIndex, false);
                            iListView.SetItemChecked (itemIndex, false);
                        }
                    }
                } else {
                    iSelectedItems.Remove (position);
                }
            }

            // Skipped after the mode has ended, when the list has been nulled.
            if (iSelectedItems != null) {
                ShowAvailableActions (mode);

                // Counts above 1 use the plural string; 0 and 1 use the singular.
                if (iSelectedItems.Count > 1) {
                    mode.Title = string.Format (iContext.Resources.GetString (Resource.String.x_tracks_selected), iSelectedItems.Count);
                } else {
                    mode.Title = string.Format (iContext.Resources.GetString (Resource.String.x_track_selected), iSelectedItems.Count);
                }
            }
        }

        /// <summary>
        /// Builds two parallel lists from the selected positions. Media data come from the view
        /// model's Snapshot, and playlist items come from the adapter. Each menu id runs one
        /// command and then finishes the mode.
        /// </summary>
        public bool OnActionItemClicked (ActionMode mode, IMenuItem item)
        {
            var itemList = new List<IPlaylistItem> ();
            var datumList = new List<IMediaDatum>();
            foreach (var i in iSelectedItems) {
                datumList.Add (((PlaylistMediaDatumItem)iViewModel.Snapshot [(int)i]).MediaDatumItem.MediaDatum);
                itemList.Add((IPlaylistItem)iAdapter.Items[(int)i]);
            }

            switch (item.ItemId) {
            case Resource.Id.playlist_item_menu_play_now:
                iViewModel.CommandPlayNow.Execute(datumList);
                mode.Finish ();
                return true;
                    
            case Resource.Id.playlist_item_menu_play_next:
                iViewModel.CommandPlayNext.Execute(datumList);
                mode.Finish ();
                return true;
                    
            case Resource.Id.playlist_item_menu_play_later:
                iViewModel.CommandPlayLater.Execute(datumList);
                mode.Finish ();
                return true;

            case Resource.Id.playlist_item_menu_add_to:
                iViewModel.CommandAddto.Execute(datumList);
                mode.Finish ();
                return true;
                    
            case Resource.Id.playlist_item_menu_favourite:
                iViewModel.CommandFavourite.Execute(datumList);
                mode.Finish ();
                return true;

            case Resource.Id.playlist_item_menu_unfavourite:
                iViewModel.CommandUnFavourite.Execute(datumList);
                mode.Finish ();
                return true;

            case Resource.Id.playlist_item_menu_information:
                // Only the first datum is used; ShowAvailableActions shows this item only when
                // exactly one row is selected.
                iViewModel.CommandInformation.Execute(datumList[0]);
                mode.Finish ();
                return true;

            case Resource.Id.playlist_item_menu_delete:
                // Delete takes the adapter's playlist items rather than media data.
                iViewModel.CommandTrackDelete.Execute (itemList);
                mode.Finish ();
                return true;

            };
            // Unknown menu ids are reported as not handled.
            return false;
        }

        /// <summary>
        /// Each new mode gets a fresh handler that captures that mode, so InsertAvailable changes
        /// refresh the current mode's menu.
        /// </summary>
        public bool OnCreateActionMode (ActionMode mode, IMenu menu)
        {
            mode.MenuInflater.Inflate (Resource.Menu.playlist_item_action_items, menu);

            // This handler is added on every action mode creation and removed when that mode
            // ends.
            iPropertyChangedHandler = (sender, e) => {
                if (e.PropertyName == "InsertAvailable")
                    ShowAvailableActions(mode);
            };
            iViewModel.PropertyChanged += iPropertyChangedHandler;

            // Returning true lets the action mode start.
            iSelectedItems = new List<long> ();
            return true;
        }

        /// <summary>
        /// Unsubscribing stops property changes from reaching a finished mode. Nulling the list
        /// makes later callbacks skip the menu and title updates.
        /// </summary>
        public void OnDestroyActionMode (ActionMode mode)
        {
            iViewModel.PropertyChanged -= iPropertyChangedHandler;
            iSelectedItems = null;
            iAdapter.Selected.Clear();
        }

        public bool OnPrepareActionMode (ActionMode mode, IMenu menu)
        {
            return true;
        }

        /// <summary>
        /// Maps selected positions to media data through the adapter's Items, unlike
        /// OnActionItemClicked, which uses the Snapshot.
        /// </summary>
        private List<IMediaDatum> GetDatumsFromIndex()
        {
            return iSelectedItems.Select(x => ((PlaylistMediaDatumItem)iAdapter.Items[(int)x]).MediaDatumItem.MediaDatum).ToList();
        }

        /// <summary>
        /// Asks the view model which actions suit the selected data and shows only those menu
        /// items. Runs on every check change and on each InsertAvailable property change.
        /// </summary>
        private void ShowAvailableActions (ActionMode mode)
        {
            if (iSelectedItems != null) {

                var availableButtons = iViewModel.AvailableActions(GetDatumsFromIndex());

                mode.Menu.FindItem(Resource.Id.playlist_item_menu_play_now).SetVisible(availableButtons.Contains(EActions.EA_PlayNow));
                mode.Menu.FindItem(Resource.Id.playlist_item_menu_play_next).SetVisible(availableButtons.Contains(EActions.EA_PlayNext));
                mode.Menu.FindItem(Resource.Id.playlist_item_menu_play_later).SetVisible(availableButtons.Contains(EActions.EA_PlayLater));
                mode.Menu.FindItem(Resource.Id.playlist_item_menu_add_to).SetVisible(availableButtons.Contains(EActions.EA_AddTo));
                mode.Menu.FindItem(Resource.Id.playlist_item_menu_favourite).SetVisible(availableButtons.Contains(EActions.EA_Favourite));
                mode.Menu.FindItem(Resource.Id.playlist_item_menu_unfavourite).SetVisible(availableButtons.Contains(EActions.EA_UnFavourite));
                // Information acts on a single item, so it is visible only when exactly one row is
                // selected.
                mode.Menu.FindItem(Resource.Id.playlist_item_menu_information).SetVisible(iSelectedItems.Count == 1);
            }
        }
    }
}
