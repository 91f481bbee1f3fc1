/*
 * Dialog fragment that hosts a web view for an OAuth sign-in. The web view client passes each
 * location it reports, as a string, to the view model's Finish method and returns what Finish
 * returns. Any exception, including one from parsing the string with new Uri, is written to the
 * model log and reported as false. The web cache is cleared, JavaScript is turned on, and a Chrome
 * client drives the progress bar. The dialog's soft input mode is set to adjust-resize.
 */
using System;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using KazooAndroid;
using Kazoo.Core;
using MvvmCross.Droid.Shared.Attributes;
using Android.App;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Graphics;
using KazooAndroid.Controls;
using MvvmCross.Platform;

namespace KazooAndroid.Views
{
    [Android.Runtime.Register("uk.co.peldevio.kazoo.OAuthLoginView")]
    [MvxFragment(typeof(KazooViewModel), 0)]
    public class OAuthLoginView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            View view = this.BindingInflate(Resource.Layout.oauth_login, null);

            var builder = new AlertDialog.Builder(Activity);
            builder.SetView(view);

            var webView = view.FindViewById<WebView>(Resource.Id.webView);
            var webViewClient = new WebViewClientWithLocation(
                uri =>
                {
                    try
                    {
                        return (ViewModel as IOAuthLoginViewModel).Finish(new Uri(uri));
                    }
                    catch (Exception e)
                    {
                        Mvx.Resolve<IModel>().Log.Write(e.Message);
                        return false;
                    }
                });

            webView.SetWebViewClient(webViewClient);
            webView.SetBackgroundColor(Color.Transparent);

            // Clearing the cache before loading stops pages cached from an earlier sign-in from
            // being shown.
            webView.ClearCache(true);
            webView.Settings.JavaScriptEnabled = true;
            webView.SetWebChromeClient(new WebChromeClientWithProgress(
                view.FindViewById<ProgressBar>(Resource.Id.webViewLoadProgress)));

            var dialog = builder.Create();
            // AdjustResize shrinks the dialog window to make room for the on-screen keyboard.
            dialog.Window.SetSoftInputMode(SoftInput.AdjustResize);

            return dialog;
        }
    }
}
