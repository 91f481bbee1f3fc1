/*
 * Builds the login fragment's view, fills three message labels with the view model's service name,
 * and wires the password field so that the keyboard's Done action hides the soft keyboard and runs
 * the view model's login command.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using Android.Views.InputMethods;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), 0, false)]
    [Register("uk.co.peldevio.kazoo.LoginView")]
    public class LoginView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflates with no parent, so the returned view is not attached here; bindings resolve
            // against this fragment's ViewModel.
            var view = this.BindingInflate(Resource.Layout.login_view, null);

            // The 'as' cast gives null for any other view model type, and vm is then used without
            // a check, so this fragment needs a LoginViewModel.
            LoginViewModel vm = ViewModel as LoginViewModel;

            var LoginMessageTextView = view.FindViewById<TextView>(Resource.Id.login_message_tv);
            // Each localised string gets the service name as its first format argument; the two
            // labels below follow the same pattern.
            LoginMessageTextView.Text = string.Format(Resources.GetString(Resource.String.LoginEnterPasswordMsg), vm.ServiceName);

            var CreateAccountMessageTextView = view.FindViewById<TextView>(Resource.Id.login_create_account_tv);
            CreateAccountMessageTextView.Text = string.Format(Resources.GetString(Resource.String.LoginCreateAccount), vm.ServiceName);

            var ForgotPasswordMessageTextView = view.FindViewById<TextView>(Resource.Id.login_forgot_password_tv);
            ForgotPasswordMessageTextView.Text = string.Format(Resources.GetString(Resource.String.ForgotPassword), vm.ServiceName);

            var PasswordTextView = view.FindViewById<TextView>(Resource.Id.login_password);
            PasswordTextView.EditorAction += (object sender, TextView.EditorActionEventArgs e) => 
            {
                // Only Done is consumed; every other action sets Handled to false so the text view
                // keeps its default handling.
                if (e.ActionId == ImeAction.Done)
                {
                    var imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                    imm.HideSoftInputFromWindow(PasswordTextView.WindowToken, 0);
                    // The keyboard is hidden before the login command runs; the command gets a
                    // null parameter.
                    vm.CommandLogin.Execute(null);
                    e.Handled = true;
                }
                else
                {
                    e.Handled = false;
                }
            };

            return view;
        }
    }
}
