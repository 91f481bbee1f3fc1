/*
 * Hosts a web page in a settings tab and lets the view model decide when the page has reached its
 * end location. Each location reported by WebViewClientWithLocation goes to
 * ICloudAuthViewModel.Finish. A true result clears the web cache and all cookies and is returned
 * to the client, and any exception is logged and returned as false. Page loading progress drives
 * the tab's progress bar through WebChromeClientWithProgress.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Kazoo.Core;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;

namespace KazooAndroid
{
    [MvxFragment(typeof(SettingsTabbedViewModel), 0)]
    [Register("uk.co.peldevio.kazoo.SettingsPeldevioLabsTabView")]
    public class SettingsPeldevioLabsTabView : SuspendableFragment
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.settings_linnlabs_tab_view, null);

            var webView = view.FindViewById<WebView>(Resource.Id.peldevioLabsWebView);

            var webViewClient = new Controls.WebViewClientWithLocation(uri =>
            {
                try
                {
                    // new Uri throws on a malformed string, and the cast throws if the view model
                    // is not ICloudAuthViewModel; both reach the outer catch and give false.
                    var finished = ((ICloudAuthViewModel)ViewModel).Finish(new Uri(uri));

                    if (finished)
                    {
                        webView.ClearCache(true);
                        try
                        {
                            // A failure here is only logged, so finished is still returned as
                            // true.
                            CookieManager.Instance.RemoveAllCookies(null);
                        }
                        catch (Exception e)
                        {
                            Mvx.Resolve<IModel>().Log.Write("Error clearing cookies: " + e);
                        }
                    }

                    return finished;
                }
                catch (Exception e)
                {
                    Mvx.Resolve<IModel>().Log.Write(e.Message);
                    return false;
                }
            });

            webView.SetWebViewClient(webViewClient);
            webView.SetBackgroundColor(Android.Graphics.Color.Transparent);

            // The cache is cleared before the first load as well as after finishing, so the page
            // is not served from an earlier visit's cache.
            webView.ClearCache(true);
            webView.Settings.JavaScriptEnabled = true;

            webView.SetWebChromeClient(new WebChromeClientWithProgress(view.FindViewById<ProgressBar>(Resource.Id.peldevioLabsProgressBar)));
            return view;
        }
    }
}
