/*
 * Forwards the app's analytics hooks to the AppCenter SDK. Initialisation starts the Analytics and
 * Crashes services, and enabling, event tracking and error reports pass straight to the matching
 * AppCenter calls.
 */
using Kazoo.Core;
using System;
using System.Collections.Generic;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace KazooAndroid
{
    public class AppCenterAnalytics : AnalyticsSupport
    {
        /// <summary>
        /// App identifier handed to AppCenter.Start.
        /// </summary>
        private const string kProjectId = "YOUR_APPCENTER_APP_SECRET";

        #region implemented abstract members of AnalyticsSupport

        protected override void OnSetEnabled(bool enabled)
        {
            AppCenter.SetEnabledAsync(enabled);
        }

        protected override void OnInitialise(string installId)
        {
            // The log level is set before Start so the SDK's own startup messages are included.
            AppCenter.LogLevel = Microsoft.AppCenter.LogLevel.Verbose;

            // Initialize AppCenter
            AppCenter.Start(
                kProjectId,
                typeof(Analytics),
                typeof(Crashes));
        }

        protected override void OnTrack(string key, IDictionary<string, string> data)
        {
            // The data dictionary goes to AppCenter unchanged as the event's properties.
            Analytics.TrackEvent(key, data);
        }

        protected override void OnReportException(Exception ex, IDictionary<string, string> additionalInfo)
        {
            Crashes.TrackError(ex, additionalInfo);
        }

        #endregion

    }
}
