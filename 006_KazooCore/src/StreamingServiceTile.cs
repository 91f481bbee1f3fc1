/*
 * Shared base for tiles backed by a streaming service. It combines room presence, playlist source
 * enablement and the service's combined state into busy flags, sets the logout button's visibility
 * and enablement from the service state, and keeps the latest endpoint the service reports.
 * Watcher updates are scheduled onto the tile's thread and are skipped once the tile is disposed.
 * UpdateBusyState rebuilds the search profile through the abstract UpdateSearchProfile only when
 * the busy state changes or no profile has been set yet. Derived tiles may add flags by overriding
 * GetBusyState.
 */
using System;
using CyreTro.Os.App;
using meldaTo;
using StreamingService;

namespace Kazoo.Core
{
    public abstract class StreamingServiceTile : MediaEndpointTile
    {
        public StreamingServiceTile(
            IWatchableThread        aThread,
            string                  aId,
            string                  aSettingsId,
            string                  aTitle,
            IStreamingService       aStreamingService,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchablePlaylistEnabled,
            Models.MediaEndpointType aMediaEndpointType,
            ILog                    aLog
            )
            : base(
                aThread,
                aId,
                aSettingsId,
                aTitle,
                string.Empty,
                aMediaEndpointType,
                ETileType.EStreamingService,
                aLog
            )
        {
            iStreamingService = aStreamingService;

            iWatcherHasRoom = WatcherExtensions.CreateWatcher(
                aWatchableHasRoom,
                (hasRoom) =>
                {
                    iHasRoom = hasRoom;
                    // Scheduled here and below, since the first call comes before the derived
                    // tile has set the fields its search profile needs.
                    aThread.Schedule(() => { if (!disposed) UpdateBusyState(); });
                }
            );

            // The state copy and the recomputation both run inside the scheduled action, so the
            // state is applied on the tile's thread and is ignored after disposal. Logout is shown
            // for every state except UPLogin.
            iWatcherStreamingServiceState = iStreamingService.CombinedState.Subscribe((combinedState) =>
            {
                aThread.Schedule(() => {
                    if (!disposed)
                    {
                        iServiceState = combinedState.State;
                        SetHasLogout(iServiceState != EStreamingServiceState.UPLogin);
                        // show logout button when authenticated/loading but not when loading after login
                        // this means logout is still enabled when creating profile
                        SetLogoutEnabled(
                            (iServiceState == EStreamingServiceState.Available || iServiceState == EStreamingServiceState.Busy)
                            ||
                            (iServiceState == EStreamingServiceState.Unknown));
                        UpdateBusyState();
                    }
                });
            });

            iWatcherPlaylistEnabled = WatcherExtensions.CreateWatcher(
                aWatchablePlaylistEnabled,
                (enabled) =>
                {
                    iPlaylistEnabled = enabled;
                    aThread.Schedule(() => { if (!disposed) UpdateBusyState(); });
                }
            );

            endpoint = null;
            // Assigned directly in the callback, without scheduling or a disposed check; Endpoint
            // returns null until the service reports an endpoint.
            endpointWatcher = aStreamingService.Endpoint.Subscribe((ep) => endpoint = ep);
        }

        public override IProxyMediaEndpoint Endpoint
        {
            get
            {
                return endpoint;
            }
        }

        /// <summary>
        /// Virtual so derived tiles can add more flags. Any service state other than Available adds
        /// a flag: Busy adds Loading, and every other state adds StreamingServiceUnavailable.
        /// Example: with the room present, the playlist source enabled and the service Busy, the
        /// result is Loading alone.
        /// </summary>
        protected virtual EBusyState GetBusyState()
        {
            EBusyState busyState = EBusyState.None;

            if (!iHasRoom)
            {
                busyState |= EBusyState.SelectedRoomUnavailable;
            }

            if (!iPlaylistEnabled)
            {
                busyState |= EBusyState.PlaylistSourceUnavailable;
            }

            if (iServiceState != EStreamingServiceState.Available)
            {
                switch (iServiceState)
                {
                    case EStreamingServiceState.Busy:
                        busyState |= EBusyState.Loading;
                        break;
                    default:
                        busyState |= EBusyState.StreamingServiceUnavailable;
                        break;
                }
            }

            return busyState;
        }

        /// <summary>
        /// Reads the previous value before SetBusyState overwrites it. The search profile is
        /// rebuilt only when the state changes, or on the first call while iSetSearchProfile is
        /// still false. Search is available only when the new state is None.
        /// </summary>
        protected void UpdateBusyState()
        {
            EBusyState oldBusyState = iWatchableBusyState.Value;
            EBusyState newBusyState = GetBusyState();
            SetBusyState(newBusyState);
            if (newBusyState != oldBusyState || !iSetSearchProfile)
            {
                UpdateSearchProfile(newBusyState == EBusyState.None);
                iSetSearchProfile = true;
            }

            UpdateEnabled(newBusyState);
        }

        /// <summary>
        /// Flags are compared for equality, so only a lone StreamingServiceUnavailable or a lone
        /// Loading counts; combined with any other flag, the tile stays disabled. Example: Loading
        /// alone with the service Busy enables the tile, while SelectedRoomUnavailable | Loading
        /// disables it. The two login states keep an unavailable service from enabling the tile.
        /// </summary>
        private void UpdateEnabled(EBusyState aState)
        {
            var loading = (aState == EBusyState.StreamingServiceUnavailable || aState == EBusyState.Loading)
                && iServiceState != EStreamingServiceState.UPLogin
                && iServiceState != EStreamingServiceState.UPLoginError;

            SetEnabled(aState == EBusyState.None || loading);
        }

        public override void Logout()
        {
            iStreamingService.Logout();
        }

        /// <summary>
        /// Setting disposed here also stops any scheduled actions that have not yet run from
        /// updating the tile.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherStreamingServiceState.Dispose();
                    iWatcherPlaylistEnabled.Dispose();
                    iWatcherHasRoom.Dispose();
                    endpointWatcher.Dispose();
                }
            }
        }

        protected abstract void UpdateSearchProfile(bool aAvailable);
        
        private readonly IDisposable    iWatcherStreamingServiceState;
        private readonly IStreamingService iStreamingService;
        private readonly IDisposable    iWatcherHasRoom;
        private readonly IDisposable    iWatcherPlaylistEnabled;
        private readonly IDisposable    endpointWatcher;

        private bool                    iHasRoom;
        /// <summary>
        /// Until the first service state arrives, GetBusyState works from this default value.
        /// </summary>
        private EStreamingServiceState  iServiceState = default(EStreamingServiceState);
        private bool                    iPlaylistEnabled;

        private bool                    iSetSearchProfile;

        private bool                    disposed;
        private IProxyMediaEndpoint     endpoint;
    }
}
