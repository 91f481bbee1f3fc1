/*
 * Shows a titled alert dialog around the bound TuneInPasswordView layout and makes the keyboard's
 * Done action on the password field run the view model's login command. Inflating through the
 * binding context comes first so the layout's bindings point at this fragment's view model. The
 * dialog is then built from that view, and the editor action is hooked last.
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
	[Register("uk.co.peldevio.kazoo.TuneInPasswordView")]
	[MvxFragment(typeof(KazooViewModel), Resource.Id.TuneInPasswordView, false)]
	public class TuneInPasswordView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            View view = this.BindingInflate(Resource.Layout.TuneInPasswordView, null);
            Dialog dialog = new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.TuneInPassword_kTitle)
                .SetView(view)
                .Create();

            // The Done handler below depends on the bound view model being a
            // TuneInPasswordViewModel.
            TuneInPasswordViewModel vm = ViewModel as TuneInPasswordViewModel;
            EditText et = view.FindViewById<EditText>(Resource.Id.PasswordText);
            et.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    var imm = Context.GetSystemService(Context.InputMethodService) as InputMethodManager;
                    // The keyboard tied to the field's window is dismissed before the login
                    // command runs.
                    imm.HideSoftInputFromWindow(et.WindowToken, HideSoftInputFlags.None);
                    // The command is run with a null parameter, so it must take its input from the
                    // view model's bound state.
                    vm.CommandLogin.Execute(null);
                    // Handled stops the field's default Done behaviour; any other action falls
                    // through to the field.
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            };
            return dialog;
        }
    }
}
