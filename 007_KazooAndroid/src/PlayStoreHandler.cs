/*
 * Answers app-store questions on Android for known apps: whether an app is installed, launching
 * it, and opening its store page. It uses a package name and a launch URI for each app, and
 * Spotify is the only app mapped. Installation is checked through the package manager, and links
 * open through ACTION_VIEW intents started from the given context.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Net;
using Kazoo.Core.Models;

namespace KazooAndroid
{
    class PlayStoreHandler : IModelAppStoreHandler
    {
        readonly IDictionary<EStoreApp, string> iLaunchLinks;
        readonly IDictionary<EStoreApp, string> iStoreLinks;
        readonly Context iContext;

        public PlayStoreHandler(Context aContext)
        {
            iContext = aContext;
            // android names for apps of interest
            iStoreLinks = new Dictionary<EStoreApp, string>
                {
                    {EStoreApp.Spotify, "com.spotify.music"}
                };

            // commands to load these apps if they are present
            iLaunchLinks = new Dictionary<EStoreApp, string>
                {
                    {EStoreApp.Spotify, "spotify://"}
                };
        }

        /// <summary>
        /// Returns true unconditionally, because IsAppInstalled can ask the package manager.
        /// </summary>
        public bool CanQueryAppInstallationState { get { return true; } }

        public bool IsAppInstalled(EStoreApp aApp)
        {
            // An app with no mapping reports false without asking the package manager.
            return iStoreLinks.ContainsKey(aApp)
                   && IsAppInstalled(iStoreLinks[aApp]);
        }

        public bool OpenStoreApp(EStoreApp aApp)
        {
            // Checks run in order and stop at the first false: a launch URI exists, the app is
            // installed, and the intent starts.
            return iLaunchLinks.ContainsKey(aApp) 
                && IsAppInstalled(aApp) 
                && OpenWebLink(iLaunchLinks[aApp]);
        }

        public bool OpenStoreInstallerPage(EStoreApp aApp)
        {
            if (iStoreLinks.ContainsKey(aApp))
            {
                var uri = string.Format("market://details?id={0}", iStoreLinks[aApp]);
                return OpenWebLink(uri);
            }

            return false;
        }

        /// <summary>
        /// Callers pass the package name from iStoreLinks. A NameNotFoundException from
        /// GetPackageInfo means the package is not installed.
        /// </summary>
        bool IsAppInstalled(string uri)
        {
            var pm = iContext.PackageManager;
            var isAppInstalled = false;

            try
            {
                pm.GetPackageInfo(uri, Android.Content.PM.PackageInfoFlags.Activities);
                isAppInstalled = true;
            }
            catch (Android.Content.PM.PackageManager.NameNotFoundException)
            {
                isAppInstalled = false;
            }

            return isAppInstalled;
        }

        public bool OpenWebLink(string aUri)
        {
            var launchIntent = new Intent(Intent.ActionView);
            // NewTask lets the activity start from a context that is not an activity, such as the
            // application context.
            launchIntent.AddFlags(ActivityFlags.NewTask);
            launchIntent.SetData(Uri.Parse(aUri));
            try
            {
                iContext.StartActivity(launchIntent);
            }
            catch (ActivityNotFoundException)
            {
                // No installed app can handle the link.
                return false;
            }
            return true;
        }
    }
}
