/*
 * Shows a news item as a web page inside an alert dialog. The web view's location callback keeps
 * the dialog on the item's own Url. Any other address is handed to an outside app through a view
 * intent, and the dialog is then dismissed. Dismissal runs the view model's close command before
 * the base handling, when the view model is a NewsItemViewModel.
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
using MvvmCross.Droid.Shared.Attributes;
using Kazoo.Core;
using KazooAndroid.Controls;
using Android.Webkit;
using MvvmCross.Localization;
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using Peldevio.Ticketing;
using CyreTro.Xen;
using Exception = System.Exception;
using WebView = Android.Webkit.WebView;


namespace KazooAndroid
{
    [MvxFragment(typeof(KazooViewModel), Resource.Id.content_frame, addToBackStack:false)]
    [Register("uk.co.peldevio.kazoo.NewsItemView")]
    public class NewsItemView : SuspendableDialogFragment
    {
        protected override Dialog CreateDialogView(Bundle savedInstanceState)
        {
            var newsItemView = this.BindingInflate(Resource.Layout.NewsItemView, null);
            var webView = newsItemView.FindViewById<WebView>(Resource.Id.WebView);
            // Any location that differs from NewsItemViewModel.Url, such as a link inside the
            // article, is opened with ActionView in whichever app handles it, and the dialog
            // closes. The item's own Url returns false and stays in the web view.
            var client = new WebViewClientWithLocation((s) =>
            {
                if (s != NewsItemViewModel.Url)
                {
                    Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(s));
                    StartActivity(intent);
                    Dismiss();
                    return true;
                }
                return false;
            });
            webView.SetWebViewClient(client);
            // A transparent background lets the dialog's own background show behind the page.
            webView.SetBackgroundColor(Color.Transparent);
            // Passing true also clears disk-cached files, so each showing fetches the page again.
            webView.ClearCache(true);
            webView.Settings.JavaScriptEnabled = true;
            // The chrome client is given the progress bar from the inflated layout, so page load
            // progress is shown there.
            webView.SetWebChromeClient(new WebChromeClientWithProgress(newsItemView.FindViewById<ProgressBar>(Resource.Id.ProgressBar)));
            
            var builder = new AlertDialog.Builder(Activity);
            builder.SetView(newsItemView);
            return builder.Create();
        }

        public NewsItemViewModel NewsItemViewModel => ViewModel as NewsItemViewModel;

        public override void OnDismiss(IDialogInterface dialog)
        {
            // The null-conditional call skips the command when ViewModel is not a
            // NewsItemViewModel.
            NewsItemViewModel?.CommandClose.Execute(null);
            base.OnDismiss(dialog);
        }

    }
}
