/*
 * Activity that shows the registration web page in a WebView and turns page navigation into
 * view-model commands. The finished page runs CommandIsFinished, and the close page runs
 * CommandClose. A progress bar is shown while a page loads.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using KazooAndroid.Controls;
using Kazoo.Core;

namespace KazooAndroid
{
    [Activity(Name = "uk.co.peldevio.kazoo.RegisterActivity", Label = "@string/action_register", Icon = "@drawable/Icon")]
    public class RegisterView : SuspendableChildActivity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            this.OnCreateWithToolBar(bundle, Resource.Layout.activity_register);
            var webView = this.FindViewById<WebView>(Resource.Id.web_register);
            var webViewClient = new WebViewClientWithLocation();
            webViewClient.OnLocationChanged += (s, e) =>
                {
                    // The finished page is checked first, and the return stops a location from
                    // also triggering close.
                    if (CoreHelper.IsRegistrationOnFinishedPage(e.Location))
                    {
                        RegisterViewModel viewModel = (RegisterViewModel)this.ViewModel;
                        viewModel.CommandIsFinished.Execute(null);
                        return;
                    }

                    if (CoreHelper.IsRegistrationOnClosePage(e.Location))
                    {
                        RegisterViewModel viewModel = (RegisterViewModel)this.ViewModel;
                        viewModel.CommandClose.Execute(null);
                    }
                };

            webView.SetWebViewClient(webViewClient);
            webView.SetBackgroundColor(Color.Transparent);
            // Clearing the cache makes the page load from the network each time the screen opens.
            webView.ClearCache(true);
            webView.Settings.JavaScriptEnabled = true;

            webView.SetWebChromeClient(new WebChromeClientWithProgress(this.FindViewById<ProgressBar>(Resource.Id.progress_register)));
        }
    }

    /// <summary>
    /// Shows its progress bar while a page loads and hides it when loading completes.
    /// </summary>
    public class WebChromeClientWithProgress : WebChromeClient
    {
        private readonly ProgressBar iProgressBar;
  
        public WebChromeClientWithProgress(ProgressBar aProgressBar)
        {
            this.iProgressBar = aProgressBar;
        }

        public override void OnProgressChanged(WebView view, int newProgress)
        {
            // Only Invisible and Visible are toggled. For example, progress 40 shows an Invisible
            // bar and 100 hides a Visible one, while a bar set to Gone stays Gone.
            if (newProgress < 100 && this.iProgressBar.Visibility == ViewStates.Invisible)
            {
                this.iProgressBar.Visibility = ViewStates.Visible;
            }
            else if (newProgress == 100 && this.iProgressBar.Visibility == ViewStates.Visible)
            {
                this.iProgressBar.Visibility = ViewStates.Invisible;
            }

            base.OnProgressChanged(view, newProgress);
        }
    }
}
