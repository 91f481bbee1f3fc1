/*
 * Turns the update proxy's status events into a single final outcome for one update run. On
 * construction it hooks the watchdog and the proxy's change event, then checks status once
 * straight away, so an update that has already finished is reported without waiting for an event.
 * Each check uses the v2 job lookup when a job id exists and the proxy version is above 1, and the
 * v1 executor state otherwise. Whichever outcome arrives first, including a watchdog Timeout, goes
 * to the callback; later ones are dropped.
 */
using System;
using System.Linq;
using lorbeTor.Topology.Updates;
using CyreTro.Os.App;
using meldaTo;

namespace teldaBex.DeviceUpdates.Components
{
    internal class UpdateProgressWatcher : IDisposable
    {
        readonly ILog log;
        readonly object lockObj;
        readonly IWatchdog watchdog;
        readonly bool succeedIfOnLatest;
        readonly Action<EUpdateStatus> callback;
        readonly IProxyUpdateWatcher proxyUpdateWatcher;
        /// <summary>
        /// Either the job id returned by a v2 apply or recover call, or kNoJobId, which forces the
        /// v1 path.
        /// </summary>
        int jobId;
        /// <summary>
        /// Guarded by lockObj; once it is true, no further outcome reaches the callback.
        /// </summary>
        bool calledBack;

        public UpdateProgressWatcher(IWatchdog watchdog, bool succeedIfOnLatest, IProxyUpdateWatcher proxyUpdateWatcher,
                                     Action<EUpdateStatus> callback, int jobId, ILog log)
        {
            this.log = log;
            this.jobId = jobId;
            this.watchdog = watchdog;
            this.callback = callback;
            this.succeedIfOnLatest = succeedIfOnLatest;
            this.proxyUpdateWatcher = proxyUpdateWatcher;
            lockObj = new object();

            string version = (this.jobId == UpdateWorker.kNoJobId ? "v1" : "v2");
            this.log.With("UpdateProgressWatcher", "ctr").Write($"Job Id: {this.jobId} (Version: {version}");            

            // Handlers are attached before the first CheckStatus so a change during the check is
            // not missed. The callback may therefore fire inside this constructor.
            this.watchdog.Elapsed += WatchdogElapsed;
            this.proxyUpdateWatcher.EventChanged += StatusChanged;

            CheckStatus();
        }

        /// <summary>
        /// The flag is read and set under the lock, but the callback runs outside it. Even when a
        /// watchdog event and a proxy event race, only the first caller invokes it.
        /// </summary>
        void Callback(EUpdateStatus status)
        {
            bool wasAlreadyCalledBack = false;

            lock (lockObj)
            {
                wasAlreadyCalledBack = calledBack;

                if (!calledBack)
                {
                    calledBack = true;
                }
            }

            // only call the completion callback once
            if (!wasAlreadyCalledBack)
            {
                callback(status);
            }
        }

        void WatchdogElapsed(object sender, EventArgs e)
        {
            Callback(EUpdateStatus.Timeout);
        }

        /// <summary>
        /// Each proxy event is reported to the watchdog as activity before the status is checked.
        /// </summary>
        public void StatusChanged(object sender, EventArgs args)
        {
            watchdog.NotifyAlive();
            CheckStatus();
        }

        void CheckStatus()
        {
            // both of these may be null until they are provided by the proxy 
            IJobStatus jobStatus = proxyUpdateWatcher.JobStatus;
            IExecutorStatus executorStatus = proxyUpdateWatcher.ExecutorStatus;
            ISoftwareStatus softwareStatus = proxyUpdateWatcher.SoftwareStatus;

            int proxyVersion = proxyUpdateWatcher.ProxyVersion;
            // For example, jobId 7 with ProxyVersion 2 reads the jobs list. jobId 7 with
            // ProxyVersion 1, or kNoJobId with any version, falls through to the executor status.
            if (jobId != UpdateWorker.kNoJobId && proxyVersion > 1) // v2 is better supported on versions greater than 1, [v1 = 1].
            {
                // v2
                var theJob = jobStatus?.Jobs.SingleOrDefault(j => ((long)j.Id) == jobId);

                // No matching job, or a job not yet Closed, leaves the outcome pending. Error,
                // Interrupted and any other outcome all map to Failure.
                if (theJob != null)
                {
                    if (theJob.Status == EJobStatus.Closed)
                    {
                        log.With("UpdateWorker", "CheckStatus")
                            .Write($"Updater V2 has finished: [Id: {theJob.Id}] [Outcome: {theJob.Outcome}] [CloseMsg: {theJob.CloseMessage}]");

                        switch (theJob.Outcome)
                        {
                            case EJobOutcome.Success:
                                Callback(EUpdateStatus.Success);
                                break;
                            case EJobOutcome.Error:
                            case EJobOutcome.Interrupted:
                            default:
                                Callback(EUpdateStatus.Failure);
                                break;
                        }
                    }
                }
            }
            else 
            {
                // v1
                if (executorStatus?.Status == EExecutorStatus.Error)
                {
                    log.With("UpdateProgressWatcher", "CheckStatus").Write("Updater V1 has finished with status error.");
                    Callback(EUpdateStatus.Failure);
                }
                else if (executorStatus?.Status == EExecutorStatus.Complete)
                {
                    log.With("UpdateProgressWatcher", "CheckStatus").Write("Updater V1 has finished with status success!");
                    Callback(EUpdateStatus.Success);
                }
            }

            // This runs after either path. Because of the once-only callback, a Failure found
            // above wins over it. Update enables this check so being on the latest software counts
            // as success; Recover does not.
            if (succeedIfOnLatest && softwareStatus?.Status == ESoftwareStatus.OnLatest)
            {
                Callback(EUpdateStatus.Success);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                watchdog.Elapsed -= WatchdogElapsed;
                proxyUpdateWatcher.EventChanged -= StatusChanged;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
