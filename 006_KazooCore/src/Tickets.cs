/*
 * Builds support tickets from a short user request, attaches log and settings text, and submits
 * them to a ticketing endpoint. The endpoint is rebuilt from the feed overrides each time their
 * watcher fires, so a Create call uses the endpoint built most recently. Submission results are
 * moved back onto the watchable thread, where they are logged and passed to the caller's callback.
 * Disposing the factory stops the overrides watcher.
 */
using System;
using System.Collections.Generic;
using Peldevio.Ticketing;
using Peldevio.Ticketing.Interfaces;
using meldaTo;
using CyreTro.Os.App;
using CyreTro.Xen;

namespace Kazoo.Core
{
    /// <summary>
    /// Carries the user's choices for one ticket: its type and free-text comments.
    /// </summary>
    public class TicketRequest
    {
        public ETicketType TicketType { get; set; }
        public string Comments { get; set; }
    }

    public class TicketFactory : ITicketFactory, IDisposable
    {
        /// <summary>
        /// Not readonly, because the feed-overrides watcher replaces it; null until that watcher
        /// has run.
        /// </summary>
        private Peldevio.Ticketing.Interfaces.ITicketEndpoint iEndpoint;
        private readonly Logger iLogger;
        private readonly IAppSettings iSettings;
        private readonly IWatchableThread iWatchableThread;

        private readonly Func<string> iSettingsText;
        private readonly string iProduct;
        private readonly EReleaseQuality iReleaseQuality;
        private readonly Version iVersion;
        private readonly INetworkInfo iNetworkInfo;
        private readonly ISystemInfo iSystemInfo;
        private readonly IFrameworkRuntime iFrameworkRuntime;
        private readonly IDisposable feedOverridesWatcher;

        public TicketFactory(
            IWatchable<Models.IFeedOverrides> feedOverrides,
            Logger aLogger,
            IAppSettings aSettings,
            IWatchableThread aWatchableThread,
            IFrameworkRuntime aFrameworkRuntime,
            EReleaseQuality aReleaseQuality, 
            string aProduct, 
            Version aVersion, 
            Func<string> aSettingsText, 
            INetworkInfo aNetworkInfo, 
            ISystemInfo aSystemInfo)
        {
            this.iReleaseQuality = aReleaseQuality;
            this.iProduct = aProduct;
            this.iVersion = aVersion;
            this.iFrameworkRuntime = aFrameworkRuntime;
            this.iNetworkInfo = aNetworkInfo;
            this.iSystemInfo = aSystemInfo;


            // Each change of the overrides yields a fresh TicketEndpoint aimed at the overrides'
            // ticketing endpoint, and it replaces the previous one.
            this.feedOverridesWatcher = feedOverrides.CreateWatcher(overrides =>
            {
                iEndpoint = new TicketEndpoint(aFrameworkRuntime, overrides.TicketingEndpoint);
            });



            iLogger = aLogger;
            iSettings = aSettings;
            iWatchableThread = aWatchableThread;
            iSettingsText = aSettingsText;
        }


        public void Create(TicketRequest aTicketRequest, Action<ITicketSubmission> aCallback)
        {
            // Attachments are keyed "ohnet", "app" and "settings". A source whose text is null or
            // empty is left out instead of being sent blank, so the dictionary may be empty.
            var logs = new Dictionary<string, string>();

            var netLog = iLogger.NetLogText;
            if (!string.IsNullOrEmpty(netLog))
                logs.Add("ohnet", netLog);

            var appLog = iLogger.AppLogText;
            if (!string.IsNullOrEmpty(appLog))
                logs.Add("app", appLog);

            var settings = iSettingsText();
            if (!string.IsNullOrEmpty(settings))
                logs.Add("settings", settings);


            // User identity and contact details come from the app settings at the time of the
            // call, not from the request.
            var ticket = new Ticket(iSettings.InstallId,
                iSettings.UserForename,
                iSettings.UserSurname,
                iSettings.Email,
                aTicketRequest.Comments,
                iProduct,
                iVersion,
                iReleaseQuality,
                aTicketRequest.TicketType,
                logs,
                iNetworkInfo,
                iSystemInfo,
                iFrameworkRuntime);

            // Submission needs an endpoint built from the overrides; while iEndpoint is null the
            // call ends here without submitting.
            iEndpoint?.Submit(ticket, result =>
            {
                // The result arrives on whatever thread the endpoint uses; scheduling moves the
                // logging and the callback onto the watchable thread.
                iWatchableThread.Schedule(() =>
                {
                    if (result.Succeeded)
                    {
                        iLogger.AppLog.Write("Create Ticket Success: {0}", result.TicketId);
                    }
                    else
                    {
                        iLogger.AppLog.Write("Create Ticket Failure", result.Error);
                    }
                    aCallback(result);
                });
            });
        }

        public void Dispose()
        {
            this.feedOverridesWatcher.Dispose();
        }
    }
}
