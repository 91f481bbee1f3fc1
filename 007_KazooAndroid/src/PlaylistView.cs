/*
 * Hosts the playlist screen: a toolbar activity with an album-grouped list, a playlist
 * multi-choice listener, and an options menu for save, clear, repeat and shuffle. The menu's
 * titles, icons and visibility follow the view model through a property-changed handler that
 * OnCreateOptionsMenu installs and OnDestroy removes. Menu clicks run view model commands. The
 * save command only toggles ShowSaveDialog, and the resulting property change focuses the task
 * text field and shows the keyboard. Pressing Done in that field hides the keyboard and saves when
 * CanSave allows. The activity title is bound to the room.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Kazoo.Core.Playlists;
using KazooAndroid.Base;
using KazooAndroid.Controls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform.Core;
using System;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.PlaylistActivity", Label = "@string/action_playlist", Icon = "@drawable/Icon")]
    public class PlaylistView : SuspendableChildActivity
    {
        private IMenuItem iSaveMenuItem;
        /// <summary>
        /// Set once the list has been scrolled to the view model's selected index, so later
        /// SelectedIndex changes no longer move the list.
        /// </summary>
        private bool iSelectedPosition;
        /// <summary>
        /// Held so the handler can be detached when the menu is rebuilt or the activity is
        /// destroyed.
        /// </summary>
        private System.ComponentModel.PropertyChangedEventHandler iPropertyChangedHandler;

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.playlist, menu);

            iSaveMenuItem = menu.FindItem(Resource.Id.action_playlistsave);

            var vm = this.ViewModel as PlaylistViewModel;

            // The handler is attached each time the options menu is created, replacing the previous one.
            if (iPropertyChangedHandler != null)
            {
                vm.PropertyChanged -= iPropertyChangedHandler;
            }
            // The closure captures this menu instance, which is why a rebuilt menu needs a fresh
            // handler.
            iPropertyChangedHandler = delegate (object s, System.ComponentModel.PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "Shuffle":
                        this.SetMenuShuffleState(menu, vm.Shuffle);
                        break;
                    case "Repeat":
                        this.SetMenuRepeatState(menu, vm.Repeat);
                        break;
                    case "Snapshot":
                        // A snapshot change refreshes both the play-mode visibility (a room is
                        // present) and the clear and save items (the playlist is empty).
                        this.SetMenuPlayModeState(menu, vm.Room != null);
                        this.SetMenuSnapshotState(menu, vm.IsEmpty);
                        break;
                    case "ShowSaveDialog":
                        this.SetMenuSaveState(menu, vm.ShowSaveDialog);
                        break;
                    case "SelectedIndex":
                        if (!iSelectedPosition)
                        {
                            // A value of -1 means nothing is selected. The scroll waits until the
                            // list view exists and a real index arrives.
                            if (vm.SelectedIndex > -1)
                            {
                                var list = FindViewById<MvxListView>(Resource.Id.mymusic_playlist);
                                if (list != null)
                                {
                                    list.SetSelection(((PlaylistViewModel)vm).SelectedIndex);
                                    iSelectedPosition = true;
                                }
                            }
                        }
                        break;
                }
            };
            vm.PropertyChanged += iPropertyChangedHandler;

            // The initial state is applied directly because the handler reacts only to later
            // changes.
            this.SetMenuPlayModeState(menu, vm.Room != null);
            this.SetMenuShuffleState(menu, vm.Shuffle);
            this.SetMenuRepeatState(menu, vm.Repeat);
            this.SetMenuSnapshotState(menu, vm.IsEmpty);
            this.SetMenuSaveState(menu, vm.ShowSaveDialog);

            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The title and icon both reflect the current state, and the title names what the next tap
        /// does.
        /// </summary>
        private void SetMenuShuffleState(IMenu aMenu, bool aValue)
        {
            if (aValue)
            {
                aMenu.FindItem(Resource.Id.action_playlistshuffle).SetTitle(Resource.String.disable_shuffle);
                aMenu.FindItem(Resource.Id.action_playlistshuffle).SetIcon(ContextCompat.GetDrawable(this, Resource.Drawable.ic_action_playlist_shuffle_on));
            }
            else
            {
                aMenu.FindItem(Resource.Id.action_playlistshuffle).SetTitle(Resource.String.enable_shuffle);
                aMenu.FindItem(Resource.Id.action_playlistshuffle).SetIcon(ContextCompat.GetDrawable(this, Resource.Drawable.ic_action_playlist_shuffle_off));
            }
        }

        private void SetMenuRepeatState(IMenu aMenu, bool aValue)
        {
            if (aValue)
            {
                aMenu.FindItem(Resource.Id.action_playlistrepeat).SetTitle(Resource.String.disable_repeat);
                aMenu.FindItem(Resource.Id.action_playlistrepeat).SetIcon(ContextCompat.GetDrawable(this, Resource.Drawable.ic_action_playlist_repeat_on));
            }
            else
            {
                aMenu.FindItem(Resource.Id.action_playlistrepeat).SetTitle(Resource.String.enable_repeat);
                aMenu.FindItem(Resource.Id.action_playlistrepeat).SetIcon(ContextCompat.GetDrawable(this, Resource.Drawable.ic_action_playlist_repeat_off));
            }
        }

        /// <summary>
        /// Shuffle and repeat are shown only while the view model has a room.
        /// </summary>
        private void SetMenuPlayModeState(IMenu aMenu, bool aRoomAvailable)
        {
            aMenu.FindItem(Resource.Id.action_playlistshuffle).SetVisible(aRoomAvailable);
            aMenu.FindItem(Resource.Id.action_playlistrepeat).SetVisible(aRoomAvailable);
        }

        /// <summary>
        /// An empty playlist has nothing to clear or save, so both items are hidden.
        /// </summary>
        private void SetMenuSnapshotState(IMenu aMenu, bool aIsEmpty)
        {
            aMenu.FindItem(Resource.Id.action_playlistclear).SetVisible(!aIsEmpty);
            aMenu.FindItem(Resource.Id.action_playlistsave).SetVisible(!aIsEmpty);
        }

        private void SetMenuSaveState(IMenu aMenu, bool aValue)
        {
            // True means the save dialog is open. The save icon switches to its off variant, and
            // input focus moves to the task field with the soft keyboard shown.
            if (aValue)
            {
                aMenu.FindItem(Resource.Id.action_playlistsave).SetIcon(ContextCompat.GetDrawable(this, Resource.Drawable.ic_action_save_off));
                this.FindViewById(Resource.Id.task).RequestFocus();
                ((InputMethodManager)this.GetSystemService(Context.InputMethodService)).ShowSoftInput(this.FindViewById(Resource.Id.task), ShowFlags.Implicit);
            }
            else
            {
                aMenu.FindItem(Resource.Id.action_playlistsave).SetIcon(ContextCompat.GetDrawable(this, Resource.Drawable.ic_action_save));
                this.HideKeyboard();
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem aItem)
        {
            PlaylistViewModel vm = this.ViewModel as PlaylistViewModel;

            switch (aItem.ItemId)
            {
                case Resource.Id.action_playlistsave:
                    vm.CommandToggleSaveDialog.Execute(null);
                    return true;
                case Resource.Id.action_playlistclear:
                    vm.CommandDeleteAll.Execute(null);
                    return true;
                case Resource.Id.action_playlistrepeat:
                    // The repeat and shuffle commands take the desired new value, which is the
                    // opposite of the current one.
                    vm.CommandRepeat.Execute(!vm.Repeat);
                    return true;
                case Resource.Id.action_playlistshuffle:
                    vm.CommandShuffle.Execute(!vm.Shuffle);
                    return true;
                default:
                    return base.OnOptionsItemSelected(aItem);
            }
        }

        protected override void OnCreate(Bundle bundle)
        {
            OnCreateWithToolBar(bundle, Resource.Layout.playlist);

            PlaylistViewModel vm = this.ViewModel as PlaylistViewModel;
            MvxListView list = FindViewById<MvxListView>(Resource.Id.mymusic_playlist);
            // The same adapter instance goes both to the multi-choice listener and onto the list.
            AlbumGroupListAdapter adapter = new AlbumGroupListAdapter(this, vm, (IMvxAndroidBindingContext)this.BindingContext);

            list.SetOnScrollListener(new PicassoOnScrollListener(list.Context));

            list.SetMultiChoiceModeListener(new PlaylistMultiChoiceModeListener(this, vm, adapter, list));

            list.Adapter = adapter;

            // Only the Done action is consumed, and other editor actions are left to default
            // handling.
            FindViewById<EditText>(Resource.Id.task).EditorAction += delegate (Object sender, TextView.EditorActionEventArgs e)
            {
                if (e.ActionId == ImeAction.Done)
                {
                    this.HideKeyboard();

                    if (vm.CanSave)
                    {
                        vm.CommandSave.Execute(null);
                    }

                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            };

            // The toolbar title is recomputed from Room through the PlaylistTitle value converter.
            this.CreateBinding().For("Title").To<PlaylistViewModel>(v => v.Room).WithConversion("PlaylistTitle").Apply();
        }

        protected override void OnDestroy()
        {
            var vm = this.ViewModel as PlaylistViewModel;
            if (vm != null && iPropertyChangedHandler != null)
            {
                vm.PropertyChanged -= iPropertyChangedHandler;
            }
            iPropertyChangedHandler = null;
            base.OnDestroy();
        }

        private void HideKeyboard()
        {
            // With no focused view there is no window token to hide the keyboard against, so
            // nothing is done.
            if (this.CurrentFocus != null)
            {
                InputMethodManager inputManager = (InputMethodManager)this.GetSystemService(Context.InputMethodService);
                // NotAlways leaves a keyboard open if the user opened it explicitly.
                inputManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
            }
        }
    }
}
