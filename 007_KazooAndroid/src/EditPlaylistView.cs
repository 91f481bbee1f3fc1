/*
 * Fragment for editing a playlist. It inflates a bound layout and wires a draggable list to a
 * grouping adapter and the multi-select listener, which share the same adapter. It also hooks the
 * name field's Done key to rename the playlist and lets a header button start an action mode. On
 * view destruction both the list's action mode and the header's action mode are finished.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Fragment = Android.Support.V4.App.Fragment;
using MvvmCross.Core.ViewModels;
using KazooAndroid.Controls;
using MvvmCross.Binding.Droid.Views;
using Android.Widget;
using Android.Webkit;
using Kazoo.Core.Strings;
using MvvmCross.Platform;
using Debug = System.Diagnostics.Debug;
using Kazoo.Core.Playlists;
using Android.Views.InputMethods;
using CyreTro.Os.App;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.EditPlaylistView")]
    public class EditPlaylistView : SuspendableFragment
    {
		/// <summary>
		/// Set by the callback passed to Helper.AttachActionModeToHeader, so OnDestroyView can
		/// finish it.
		/// </summary>
		ActionMode iActionMode;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView (inflater, container, savedInstanceState);
            
            var view = this.BindingInflate(Resource.Layout.EditPlaylistView, null);

            var vm = this.ViewModel as EditPlaylistViewModel;

            var editPlaylistListView = view.FindViewById<DraggableListView> (Resource.Id.editPlaylistListView);

            // The same adapter instance goes to the list and to the listener, because the listener
            // reads and marks rows through it.
            var adapter = new AlbumGroupListAdapter(Context, vm, (IMvxAndroidBindingContext)BindingContext);

            editPlaylistListView.Adapter = adapter;

            editPlaylistListView.SetOnScrollListener (new PicassoOnScrollListener(editPlaylistListView.Context));
            editPlaylistListView.SetMultiChoiceModeListener (new EditPlaylistMultiChoiceModeListener (this.Activity, vm, adapter, editPlaylistListView));

            var et = view.FindViewById<EditText> (Resource.Id.playlistNameEditText);
            // Only the Done IME action hides the keyboard and renames using the current text;
            // other actions stay unhandled so default handling continues.
            et.EditorAction += (sender, e) => {
                if (e.ActionId == ImeAction.Done)
                {
                    var inputManager = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
                    inputManager.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.None);
                    vm.CommandPlaylistRename.Execute(et.Text);
                    e.Handled = true;
                }
                else
                    e.Handled = false;
            };

            Helper.AttachActionModeToHeader(view.FindViewById<Button>(Resource.Id.button), vm, view, actionMode => iActionMode = actionMode);

            return view;
        }

        public override void OnDestroyView ()
        {
            base.OnDestroyView ();


            var editPlaylistListView = this.View.FindViewById<DraggableListView>(Resource.Id.editPlaylistListView);
            // Assigning the list's own choice mode back to it finishes any list-driven
            // multi-choice action mode, which ends the listener's selection.
            editPlaylistListView.ChoiceMode = editPlaylistListView.ChoiceMode;

            // Null if the header never started an action mode.
            if (iActionMode != null) {
                iActionMode.Finish ();
            }
        }
    }
}
