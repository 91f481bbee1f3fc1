/*
 * Keeps a reference-counted Wi-Fi lock and multicast lock held while an activity is in the
 * foreground, and records which activity was last resumed. Each resume acquires both locks once
 * and each pause releases them once, so the counts balance only while every resume is paired with
 * a pause. When an activity is created, a "Mocking" string extra that parses as true turns on
 * mocking through Setup. Disposing the listener disposes both locks.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net.Wifi;
using Android.OS;
using Java.Lang;
using CyreTro.Os.App;

namespace KazooAndroid
{
    class ActivityLifecycleListener : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        private readonly WifiManager.WifiLock wifiLock;
        private readonly WifiManager.MulticastLock multicastLock;
        private Activity currentActivity;

        public ActivityLifecycleListener(Context context)
        {
            WifiManager wifiManager = (WifiManager)context.GetSystemService(Context.WifiService);
            Do.Assert(wifiManager != null);

            wifiLock = wifiManager.CreateWifiLock(WifiMode.Full, "Kazoo");
            // With reference counting, each Acquire adds one hold and each Release removes one,
            // and the lock stays in force while holds remain.
            wifiLock.SetReferenceCounted(true);

            multicastLock = wifiManager.CreateMulticastLock("Kazoo");
            multicastLock.SetReferenceCounted(true);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            var mocking = false;
            if (activity.Intent.HasExtra("Mocking"))
            {
                // TryParse accepts "true" or "false" in any letter case; any other text sets
                // mocking to false, so mocking stays off.
                bool.TryParse(activity.Intent.GetStringExtra("Mocking"), out mocking);
            }

            if (mocking)
            {
                Setup.EnableMocking();
            }
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
            wifiLock.Release();
            multicastLock.Release();

            // Cleared only if the paused activity is still the recorded one, so a late pause of an
            // older activity cannot erase a newer one that has already resumed.
            if (currentActivity == activity)
            {
                currentActivity = null;
            }
        }

        public void OnActivityResumed(Activity activity)
        {
            wifiLock.Acquire();
            multicastLock.Acquire();

            currentActivity = activity;
        }

        public Activity CurrentActivity { get
            {
                return currentActivity;
            }
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                wifiLock?.Dispose();
                multicastLock?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
