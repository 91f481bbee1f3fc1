/*
 * Wraps an auto-update client so the UI can watch whether an update is available, switch beta
 * releases on or off, and download and apply an update, with every result passed back on the
 * watchable thread. The constructor sets up three watchers: feed overrides change the client's
 * URI, availability events from the client set AvailableUpdateDetails, and changes to the beta
 * setting recompute the desired release quality. CheckForUpdates queries the client on a pool
 * thread. ApplyUpdate runs at most one Updater at a time, and that Updater clears itself when it
 * reports. Dispose sets a flag that turns pending CheckForUpdates callbacks into no-ops and
 * cancels any Updater still running.
 */
using System;
using CyreTro.Xen;
using CyreTro.Os.App;
using ohAutoUpdate;
using System.Threading.Tasks;
using System.Threading;
using Kazoo.Core.Models;

namespace Kazoo.Core
{
    public class ModelAutoUpdate : IModelAutoUpdate
    {
        internal static string kAutoUpdateFeed = "https://updates.example/applications/kazoo/updates.json";
        private readonly WatchableBetaSetting iBetaSetting;
        private readonly IDisposable iBetaWatcher;
        private readonly Watchable<bool> iUpdateAvailable;
        private readonly IWatchableThread iWatchableThread;
        private readonly EReleaseQuality iCurrentReleaseQuality;
        private readonly EPlatform iPlatform;
        private readonly EReleaseQuality iInitialReleaseQuality;
        private AutoUpdateInfo iAvailableUpdateDetails;
        private ohAutoUpdate.Interfaces.IAutoUpdate iAutoUpdate;
        private Updater iUpdater;
        private bool iDisposed;
        private readonly IDisposable feedOverridesWatcher;

        public ModelAutoUpdate(IWatchableThread aWatchableThread, IAppSettings aSettings, IWatchable<IFeedOverrides> feedOverrides,
                               ohAutoUpdate.Interfaces.IAutoUpdate aAutoUpdate, EReleaseQuality aCurrentReleaseQuality, EPlatform aPlatform)
        {
            iWatchableThread = aWatchableThread;
            iInitialReleaseQuality = aCurrentReleaseQuality;
            iCurrentReleaseQuality = aCurrentReleaseQuality;
            iPlatform = aPlatform;
            iUpdateAvailable = new Watchable<bool>(aWatchableThread, "ModelAutoUpdate.UpdateAvailable", false);
            // Force beta updates to be false on the first time autoupdate is run
            aSettings.BetaUpdates = false;
            // This must come after the line above, because WatchableBetaSetting takes its initial
            // value from aSettings.BetaUpdates, so the watchable always starts as false.
            iBetaSetting = new WatchableBetaSetting(aWatchableThread, aSettings);
            iAutoUpdate = aAutoUpdate;
            // Each time the overrides change, the client is pointed at the new AutoUpdateEndpoint.
            feedOverridesWatcher = feedOverrides.CreateWatcher(overrides => {
                iAutoUpdate.SetUri(overrides.AutoUpdateEndpoint);
            });
            // The client may raise this event on its own thread, and the AvailableUpdateDetails
            // setter asserts the watchable thread, so the assignment is scheduled.
            iAutoUpdate.EventUpdateAvailabilityChanged += (s, e) =>
            {
                iWatchableThread.Schedule(() => 
                {
                    AvailableUpdateDetails = e.Info;
                });
            };
            // The beta value passed in is ignored; GetDesiredQuality reads iBetaSetting.Value
            // itself.
            iBetaWatcher = iBetaSetting.CreateWatcher(beta =>
            {
                iAutoUpdate.DesiredQuality = GetDesiredQuality();
            });
        }

        /// <summary>
        /// Returns the quality given at construction; iCurrentReleaseQuality holds the same value.
        /// </summary>
        public EReleaseQuality CurrentApplicationQuality
        {
            get { return iInitialReleaseQuality; }
        }
        /// <summary>
        /// An alpha build always asks for eBeta. A public build asks for ePublic with beta off and
        /// for eBeta with beta on.
        /// </summary>
        private EReleaseQuality GetDesiredQuality()
        {
            if (iBetaSetting.Value || iCurrentReleaseQuality == EReleaseQuality.eAlpha)
            {
                return EReleaseQuality.eBeta;
            }
            return EReleaseQuality.ePublic;
        }

        public IWatchableSetting<bool> BetaUpdates
        {
            get
            {
                return iBetaSetting;
            }
        }

        /// <summary>
        /// Both the success path and the failure path schedule onto the watchable thread and skip
        /// the callback once disposed. On an exception the callback gets null and
        /// AvailableUpdateDetails is left unchanged. A null result from a successful check clears
        /// availability.
        /// </summary>
        public void CheckForUpdates(Action<AutoUpdateInfo> aCallback)
        {
            Task.Factory.StartNew(() =>
            {
                try {
                    var info = iAutoUpdate.CheckForUpdate();
                    iWatchableThread.Schedule(()=> 
                    {
                        if (!iDisposed) {
                            AvailableUpdateDetails = info;
                            aCallback(info);
                        }
                    });
                }
                catch (Exception) {
                    iWatchableThread.Schedule(()=> 
                    {
                        if (!iDisposed) {
                            aCallback(null);
                        }
                    });
                }
            });
        }

        public IWatchable<bool> UpdateAvailable
        {
            get
            {
                return iUpdateAvailable;
            }
        }

        public AutoUpdateInfo AvailableUpdateDetails
        {
            get
            {
                iWatchableThread.Assert();
                return iAvailableUpdateDetails;
            }
            private set
            {
                iWatchableThread.Assert();
                // UpdateAvailable is kept true exactly when the stored details are non-null.
                iUpdateAvailable.Update(value != null);
                iAvailableUpdateDetails = value; 
            }
        }

        /// <summary>
        /// A null iUpdater is what keeps updates from overlapping. Platforms other than Windows and
        /// Mac always get false.
        /// </summary>
        public bool CanApplyUpdate(AutoUpdateInfo aUpdateInfo)
        {
            iWatchableThread.Assert();
            return aUpdateInfo != null && IsSupportedPlatform() && iUpdater == null;
        }

        public void ApplyUpdate(AutoUpdateInfo aUpdateInfo, Action<uint> aProgress, Action<bool> aCallback)
        {
            iWatchableThread.Assert();
            Do.Assert(CanApplyUpdate(aUpdateInfo));
            // The completion callback disposes and clears iUpdater before calling aCallback, so
            // CanApplyUpdate can be true again inside aCallback. If both UpdateFailed and the
            // download continuation schedule a result, the first one disposes the Updater and
            // cancels its token, so the second is skipped.
            iUpdater = new Updater(iWatchableThread, iAutoUpdate, aUpdateInfo, aProgress,
                result => {
                    iUpdater.Dispose();
                    iUpdater = null;
                    aCallback(result);
                });
        }

        private bool IsSupportedPlatform()
        {
            return iPlatform == EPlatform.Windows || iPlatform == EPlatform.Mac;
        }

        public void Dispose()
        {
            // Disposing twice trips the assertion.
            Do.Assert(!iDisposed);
            iDisposed = true;
            feedOverridesWatcher.Dispose();
            iUpdateAvailable.Dispose();
            iBetaWatcher.Dispose();
            iBetaSetting.Dispose();
            if (iUpdater != null)
            {
                iUpdater.Dispose();
                iUpdater = null;
            }
        }

        /// <summary>
        /// Passes the beta flag through to app settings while exposing it as a watchable. Every
        /// member except Set only delegates to the inner Watchable.
        /// </summary>
        private class WatchableBetaSetting : IWatchableSetting<bool>
        {
            private Watchable<bool> iWatchable = null;
            private IAppSettings iSettings;

            public WatchableBetaSetting(IWatchableThread aWatchableThread, IAppSettings aSettings)
            {
                iSettings = aSettings;
                iWatchable = new Watchable<bool>(aWatchableThread, "WatchableBetaSetting", iSettings.BetaUpdates);
            }
            /// <summary>
            /// Saves the value to settings first, then returns whatever the watchable's Update
            /// reports.
            /// </summary>
            public bool Set(bool aValue)
            {
                iSettings.BetaUpdates = aValue;
                return iWatchable.Update(aValue);
            }
            public void AddWatcher(IWatcher<bool> aWatcher)
            {
                iWatchable.AddWatcher(aWatcher);
            }
            public string Id
            {
                get
                {
                    return iWatchable.Id;
                }
            }
            public void RemoveWatcher(IWatcher<bool> aWatcher)
            {
                iWatchable.RemoveWatcher(aWatcher);
            }
            public bool Value {
                get {
                    return iWatchable.Value;
                }
            }
            public void Assert()
            {
                iWatchable.Assert();
            }
            public void Execute(Action aAction)
            {
                iWatchable.Execute(aAction);
            }
            public void Schedule(Action aAction)
            {
                iWatchable.Schedule(aAction);
            }
            public void Dispose()
            {
                iWatchable.Dispose();
            }
        }

        /// <summary>
        /// Subscribes to the client's progress and failure events, applies the update after the
        /// download task finishes, and reports the result on the watchable thread unless it has
        /// been disposed.
        /// </summary>
        private class Updater : IDisposable
        {
            private readonly IWatchableThread iWatchableThread;
            private readonly ohAutoUpdate.Interfaces.IAutoUpdate iAutoUpdate;
            private readonly CancellationTokenSource iCancellationTokenSource;
            private readonly Action<uint> iProgress;
            private readonly Action<bool> iCallback;
            private readonly AutoUpdateInfo iUpdateInfo;

            public Updater(IWatchableThread aWatchableThread, ohAutoUpdate.Interfaces.IAutoUpdate aAutoUpdate, AutoUpdateInfo aUpdateInfo, Action<uint> aProgress, Action<bool> aCallback)
            {
                iAutoUpdate = aAutoUpdate;
                iWatchableThread = aWatchableThread;
                iProgress = aProgress;
                iCallback = aCallback;
                iUpdateInfo = aUpdateInfo;

                iCancellationTokenSource = new CancellationTokenSource();

                iAutoUpdate.EventUpdateProgress += UpdateProgress;
                iAutoUpdate.EventUpdateFailed += UpdateFailed;

                // ContinueWith with no options runs whether the download task finishes normally or
                // faults, so ApplyUpdate is attempted in both cases.
                iAutoUpdate.DownloadUpdate(iUpdateInfo).ContinueWith(t => {
                    var result = iAutoUpdate.ApplyUpdate(iUpdateInfo, iCancellationTokenSource.Token);
                   
                    iWatchableThread.Schedule(()=> 
                    {
                        // Cancellation here comes only from Dispose, so a disposed Updater never
                        // calls back.
                        if (!iCancellationTokenSource.IsCancellationRequested) {
                            iCallback(result);
                        }
                    });
                });
            }

            /// <summary>
            /// Progress is forwarded on the thread that raised the event; it is not scheduled onto
            /// the watchable thread.
            /// </summary>
            private void UpdateProgress(object sender, EventArgs e)
            {
                if (iProgress != null)
                {
                    iProgress(iAutoUpdate.UpdateProgress);
                }
            }

            private void UpdateFailed(object sender, EventArgs e)
            {
                iWatchableThread.Schedule(()=> 
                {
                    if (!iCancellationTokenSource.IsCancellationRequested) {
                        iCallback(false);
                    }
                });
            }

            /// <summary>
            /// Unsubscribing stops further progress and failure callbacks. Cancelling makes any
            /// callback already scheduled skip itself, and the token is also passed to ApplyUpdate.
            /// </summary>
            public void Dispose()
            {
                iAutoUpdate.EventUpdateProgress -= UpdateProgress;
                iAutoUpdate.EventUpdateFailed -= UpdateFailed;
                iCancellationTokenSource.Cancel();
                iCancellationTokenSource.Dispose();
            }
        }
    }
}
