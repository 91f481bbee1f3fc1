/*
 * Turns an update proxy's software status into two watchables: a check status and an update
 * description. UpdateProxy replaces the single subscription when the proxy instance changes. Each
 * status callback maps the status, builds UpdateInformation when an update is available, and
 * publishes both values unless disposed. The watchables start as Unknown and the placeholder
 * information.
 */
using System;
using System.Linq;
using teldaBex.DeviceUpdates.Model;
using meldaTo;
using lorbeTor.Topology.Updates;
using CyreTro.Os.App;

namespace teldaBex.DeviceUpdates
{
    internal class UpdateInformationWatcher : IUpdateInformationWatcher
    {
        private readonly ILog log;
        private readonly IWatchableThread thread;

        /// <summary>
        /// Lets status callbacks skip publishing after disposal.
        /// </summary>
        private readonly DisposeHandler disposeHandler;
        private readonly Watchable<EUpdateCheckStatus> watchableUpdateCheckStatus;
        private readonly Watchable<IUpdateInformation> watchableUpdateInformation;

        private bool disposed;
        private IProxyUpdate proxyUpdate;
        private IDisposable updateStatusWatcher;

        public UpdateInformationWatcher(IWatchableThread thread, ILog log)
        {
            this.log = log;
            this.thread = thread;

            disposeHandler = new DisposeHandler();
            watchableUpdateCheckStatus = new Watchable<EUpdateCheckStatus>(thread, "UpdateStatus", EUpdateCheckStatus.Unknown);
            watchableUpdateInformation = new Watchable<IUpdateInformation>(thread, "UpdateInformation", Model.UpdateInformation.PlaceholderInformation);
        }
        
        public IWatchable<EUpdateCheckStatus> UpdateCheckStatus  => watchableUpdateCheckStatus;
        public IWatchable<IUpdateInformation> UpdateInformation => watchableUpdateInformation;

        public void UpdateProxy(IProxyUpdate proxyUpdate)
        {
            // The same instance, including null twice, keeps the existing subscription.
            if (proxyUpdate == this.proxyUpdate)
                return;

            // If we're subscribed to a services, unsubscribe.
            updateStatusWatcher?.Dispose();
            // With a null proxy nothing is resubscribed, so the watchables keep their last values.
            updateStatusWatcher = null;

            this.proxyUpdate = proxyUpdate;
            
            if (this.proxyUpdate != null)
            {
                // Subscribe to the updates.
                SubscribeToService(proxyUpdate);
            }
        }

        private void SubscribeToService(IProxyUpdate proxyUpdate)
        {
            // This should never happen... if so there's a bug.
            Do.Assert(proxyUpdate != null, "Attempting to subscribe to a null proxy...");
            
            updateStatusWatcher = proxyUpdate.SoftwareStatus.CreateWatcher(CalculateNewUpdateStatus);
        }

        /// <summary>
        /// Any status other than UpdateAvailable publishes the placeholder. An available update
        /// with no entries also publishes the placeholder, after logging.
        /// </summary>
        private void CalculateNewUpdateStatus(ISoftwareStatus newStatus)
        {
            // Values by default
            var newUpdateStatus = GetUpdateStatus(newStatus.Status);
            IUpdateInformation newUpdateInformation = Model.UpdateInformation.PlaceholderInformation;

            //Only provide update info if the device has an update to offer
            if (newUpdateStatus == EUpdateCheckStatus.UpdateAvailable)
            {
                if (newStatus.UpdateInfo.Updates.Any())
                {
                    // The first entry is taken as the latest.
                    var latestUpdate = newStatus.UpdateInfo.Updates.First();
                    var version = latestUpdate.Version;
                    // A date that fails to parse leaves DateTime.MinValue.
                    DateTime.TryParse(latestUpdate.Date, out var date);

                    // Entries without a device id are dropped and the rest are grouped by id; a
                    // missing list yields null here and becomes an empty sequence below.
                    var exaktUpdates = newStatus.UpdateInfo
                        .ExaktUpdates?
                        .Where(x => !string.IsNullOrEmpty(x.DeviceId))
                        .GroupBy(x => x.DeviceId)
                        .Select(grp =>
                         {
                             //Strip the peldevio domain from the ID & calcualte version info
                             string maxVersion;
                             try
                             {
                                 // Picks the highest version, so 1.2 and 1.10 give 1.10. If any
                                 // version in the group fails to parse, the first raw version
                                 // string is used instead.
                                 maxVersion = grp.Select(x => new Version(x.Version)).OrderByDescending(x => x).First().ToString();
                             }
                             catch
                             {
                                 log.With(nameof(UpdateInformationWatcher), nameof(CalculateNewUpdateStatus))
                                     .Write("Failed to parse version");
                                 maxVersion = grp.First().Version;
                             }
                             // Joins every update type in the group, so types A and B with version
                             // 1.10 give the description "1.10: A,B".
                             var description = string.Join(",", grp.Select(x => x.UpdateType));

                             // The key loses its fixed domain prefix before it becomes the
                             // DeviceId.
                             return new ExaktUpdate(){
                                  DeviceId = grp.Key.Replace(@"peldevio.co.uk/", ""),
                                  Description = maxVersion + ": " + description
                             };
                         })
                        .ToArray();

                    newUpdateInformation = new UpdateInformation(version, date, exaktUpdates ?? Enumerable.Empty<ExaktUpdate>());
                }
                else
                {
                    log.With(nameof(UpdateInformationWatcher), nameof(CalculateNewUpdateStatus))
                        .Write("Device reported update was available, but no update information was found on the object");
                }
            }

            // Both values are published together, and not at all after disposal.
            disposeHandler.WhenNotDisposed(() =>
            {
                watchableUpdateCheckStatus.Update(newUpdateStatus);
                watchableUpdateInformation.Update(newUpdateInformation);
            });
        }

        /// <summary>
        /// Unlisted statuses fall back to Unknown.
        /// </summary>
        private EUpdateCheckStatus GetUpdateStatus(ESoftwareStatus softwareStatus)
        {
            switch (softwareStatus)
            {
                case ESoftwareStatus.Unknown:
                    return EUpdateCheckStatus.Unknown;
                case ESoftwareStatus.WaitingForData:
                    return EUpdateCheckStatus.Checking;
                case ESoftwareStatus.UpdateAvailable:
                    return EUpdateCheckStatus.UpdateAvailable;
                case ESoftwareStatus.OnLatest:
                    return EUpdateCheckStatus.NoUpdates;
                case ESoftwareStatus.NetworkError:
                    return EUpdateCheckStatus.CheckingFailed;
                default:
                    return EUpdateCheckStatus.Unknown;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The handler is disposed first, so later callbacks stop publishing before the watchables
        /// are disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    disposeHandler.Dispose();
                    updateStatusWatcher?.Dispose();
                    watchableUpdateCheckStatus.Dispose();
                    watchableUpdateInformation.Dispose();
                }
            }
        }
    }
}
