/*
 * Extends the shared media action mode with a delete-playlist action and its own menu. It passes
 * no single datum to the base, so the base judges which actions are available from the view
 * model's own metadata. Ids that the base does not handle fall through to the delete case here.
 */
using Android.Views;
using Kazoo.Core.Playlists;
using System;

namespace KazooAndroid
{
    public class EditPlaylistActionMode : MediaEndpointActionMode
    {
        private EditPlaylistViewModel iEditPlaylistViewModel;

        public EditPlaylistActionMode(EditPlaylistViewModel aEditPlaylistViewModel, Action aOnFinish) : base(aEditPlaylistViewModel, null, aOnFinish)
        {
            iEditPlaylistViewModel = aEditPlaylistViewModel;
        }

        public override bool OnActionItemClicked(ActionMode mode, IMenuItem menu)
        {
            if (!base.OnActionItemClicked(mode, menu))
            {
                switch (menu.ItemId)
                {
                    case Resource.Id.actionmode_playlistdelete:
                        // Deletion runs the command with no argument and then closes the mode.
                        this.iEditPlaylistViewModel.CommandPlaylistDelete.Execute(null);
                        mode.Finish();
                        return true;
                    default:
                        return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Replacing the menu resource changes what the base inflates in OnCreateActionMode.
        /// </summary>
        public override int GetMenu()
        {
            return Resource.Menu.actionmode_editplaylist;
        }
    }
}
