/*
 * Hosts the notification registration web flow in a titled alert dialog. CoreHelper checks each
 * location the web view reaches against the finished page and the close page, and the matching
 * view model command runs. Any other page is left to load. Dismissing the dialog also runs the
 * close command.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using KazooAndroid.Controls;
using Android.Webkit;
using WebView = Android.Webkit.WebView;

namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Register("uk.co.peldevio.kazoo.RegisterNotificationView")]
    public class RegisterNotificationView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            var registerView = this.BindingInflate(Resource.Layout.RegisterNotificationView, null);
            var webView = registerView.FindViewById<WebView>(Resource.Id.WebView);
            var client = new WebViewClientWithLocation();
            client.OnLocationChanged += (s, e) =>
            {
                // The finished page is tested first, so a location that matches both tests runs
                // only CommandIsFinished.
                if (CoreHelper.IsRegistrationOnFinishedPage(e.Location))
                {
                    ((RegisterNotificationViewModel)ViewModel).CommandIsFinished.Execute(null);
                }
                else if (CoreHelper.IsRegistrationOnClosePage(e.Location))
                {
                    ((RegisterNotificationViewModel)ViewModel).CommandClose.Execute(null);
                }
            };
            webView.SetWebViewClient(client);
            // A transparent background lets the dialog background show through the page.
            webView.SetBackgroundColor(Color.Transparent);
            // True also clears the disk cache, so the registration pages load fresh each time the
            // dialog is built.
            webView.ClearCache(true);
            webView.Settings.JavaScriptEnabled = true;
            // Page load progress is shown in the progress bar from the same inflated layout.
            webView.SetWebChromeClient(new WebChromeClientWithProgress(registerView.FindViewById<ProgressBar>(Resource.Id.ProgressBar)));
            
            var builder = new AlertDialog.Builder(Activity);
            builder.SetTitle(Resource.String.notification_register);
            builder.SetView(registerView);
            return builder.Create();
        }

        /// <summary>
        /// The hard cast means ViewModel must be a RegisterNotificationViewModel here, or the cast
        /// throws InvalidCastException before the base handling runs.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            ((RegisterNotificationViewModel)ViewModel).CommandClose.Execute(null);
            base.OnDismiss(dialog);
        }

    }
}
