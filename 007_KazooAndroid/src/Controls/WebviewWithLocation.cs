/*
 * Lets a WebView's owner decide which URLs the view loads and hear of each URL a page finishes
 * loading, through a client that raises OnLocationChanged with the WebView as sender.
 */
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Javax.Net.Ssl;

using System;

namespace KazooAndroid.Controls
{
    public class LocationEventArgs : EventArgs
    {
        public string Location { get; private set; }

        public LocationEventArgs(string aLocation)
        {
            Location = aLocation;
        }
    }

    public class WebViewClientWithLocation : WebViewClient
    {
        public delegate void LocationChangedHandler(object sender, LocationEventArgs e);
        public event LocationChangedHandler OnLocationChanged;
        private readonly Func<string,bool> iOverrideLoad;
        public WebViewClientWithLocation()
        {
        }
        public WebViewClientWithLocation(Func<string,bool> aOverrideload)
        {
            iOverrideLoad = aOverrideload;
        }
        /// <summary>
        /// With a callback, its result decides: true stops the WebView loading the URL, false lets
        /// it load; without one the default handling applies.
        /// </summary>
        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            if(iOverrideLoad != null)
            {
                return iOverrideLoad(url);
            }
            return base.ShouldOverrideUrlLoading(view, url);
        }
        
        public override void OnPageFinished(WebView aView, string aUrl)
        {
            if(OnLocationChanged != null)
            {
                // Raised before the base call, with the URL of the page that finished.
                OnLocationChanged(aView, new LocationEventArgs(aUrl));
            }
            base.OnPageFinished(aView, aUrl);
        }
    }
}
