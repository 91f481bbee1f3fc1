/*
 * Shows a titled alert dialog built around the bound AddToView layout, and makes the keyboard's
 * Done action on the room text field run the view model's save command. CreateDialogView inflates
 * through the binding context first, so the layout's bindings target this fragment's view model.
 * It then wraps that view in the dialog and hooks the editor action last.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using KazooAndroid.Controls;
using KazooAndroid.Helpers;
using KazooAndroid.ViewModels;
using Kazoo.Core;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V7.AppCompat.Cirrious;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Support.V7.RecyclerView;
using static Android.Views.View;
using MvvmCross.Platform;
using MvvmCross.Binding;
using Android.Views.InputMethods;

namespace KazooAndroid
{
    [Register("uk.co.peldevio.kazoo.AddToView")]
    [MvxFragment(typeof(KazooViewModel), Resource.Id.AddToView, false)]
	public class AddToView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            View view = this.BindingInflate(Resource.Layout.AddToView, null);
            Dialog dialog = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.AddTo_kTitle)
                .SetView(view)
                .Create();

            // The Done handler below depends on the bound view model being an AddToViewModel.
            AddToViewModel vm = ViewModel as AddToViewModel;
            EditText et = view.FindViewById<EditText>(Resource.Id.RoomText);
            et.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done) {
                    var imm = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
                    // The soft keyboard tied to the field's window is dismissed before the save
                    // command runs.
                    imm.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.None);
                    vm.CommandSave.Execute(null);
                    // Marking the event handled stops the field's default Done behaviour; any
                    // other action is passed back to the field.
                    e.Handled = true;
                } else {
                    e.Handled = false;
                }
            };
            return dialog;
        }
    }
}
