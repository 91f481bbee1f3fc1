/*
 * Drives a My Music tile from four watched values: room presence, media server presence, playlist
 * source enablement and the current music endpoint. Every watcher callback stores its value and
 * calls UpdateBusyState. That method recomputes the busy flags, rebuilds the search profile and
 * then sets the enabled flag, in that order. The search profile depends on the current endpoint:
 * one whose attributes include "Device" gets a DeviceSearchProfile, and any other endpoint, or
 * none, gets a MyMusicSearchProfile. The endpoint kept by the watcher is also what the Endpoint
 * property returns.
 */
using System;
using CyreTro.Os;
using CyreTro.Os.App;
using Kazoo.Core.Models;
using meldaTo;

namespace Kazoo.Core
{
    public class MyMusicTile : MediaEndpointTile, IMyMusicTile
    {
        public MyMusicTile(
            IWatchableThread        aThread,
            string                  aId,
            string                  aTitle,
            string                  aSubTitle,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aHasMediaEndpoint,
            IWatchable<bool>        aWatchablePlaylistEnabled,
            IWatchable<IMusicEndpoint>        aWatchableEndpoint,
            ITagManager             aTagManager,
            MediaEndpointType       aMediaEndpointType,
            ILog                    aLog
            )
            : base(
                aThread,
                aId,
                kSettingsId,
                aTitle,
                aSubTitle,
                aMediaEndpointType,
                ETileType.EMyMusic,
                aLog
            )
        {
            // Assigned before any watcher is created, so a search profile built from a watcher
            // callback already has the tag manager.
            iTagManager = aTagManager;

            iWatcherHasRoom = WatcherExtensions.CreateWatcher(
                aWatchableHasRoom,
                (hasRoom) =>
                {
                    iHasRoom = hasRoom;
                    UpdateBusyState();
                }
            );

            iWatcherMediaServer = WatcherExtensions.CreateWatcher(
                aHasMediaEndpoint,
                (enabled) =>
                {
                    iMediaServerPresent = enabled;
                    UpdateBusyState();
                }
            );

            iWatcherPlaylistEnabled = WatcherExtensions.CreateWatcher(
                aWatchablePlaylistEnabled,
                (enabled) =>
                {
                    iPlaylistEnabled = enabled;
                    UpdateBusyState();
                }
            );

            // Stores the proxy endpoint taken from the watched value, and a change of endpoint
            // rebuilds the search profile through UpdateBusyState.
            iWatcherMusicEndpoint = WatcherExtensions.CreateWatcher(
                aWatchableEndpoint,
                (endpoint) =>
                {
                    iMediaEndpoint = endpoint.Endpoint;
                    UpdateBusyState();
                }
            );
        }

        public override IProxyMediaEndpoint Endpoint
        {
            get
            {
                return iMediaEndpoint;
            }
        }

        /// <summary>
        /// Each missing condition adds its own flag. For example, a selected room with no playlist
        /// source and no media server yields PlaylistSourceUnavailable | MediaServerUnavailable,
        /// and the tile is disabled.
        /// </summary>
        private EBusyState GetBusyState()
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

            if (!iMediaServerPresent)
            {
                busyState |= EBusyState.MediaServerUnavailable;
            }

            return busyState;
        }

        /// <summary>
        /// Unlike the streaming service tiles, this tile rebuilds the search profile on every
        /// update, even when the busy state has not changed.
        /// </summary>
        private void UpdateBusyState()
        {
            var busyState = GetBusyState();
            SetBusyState(busyState);
            UpdateSearchProfile(busyState);
            SetEnabled(busyState == EBusyState.None);
        }

        /// <summary>
        /// Virtual so a derived tile can supply its own profile. Search is enabled only when
        /// nothing is busy and the endpoint supports search. The second argument is true when there
        /// is an endpoint that does not support listing. With no endpoint both arguments are false
        /// and the MyMusicSearchProfile branch is used.
        /// </summary>
        protected virtual void UpdateSearchProfile(EBusyState aState)
        {
            if (iMediaEndpoint != null)
            {
                foreach (var attr in iMediaEndpoint.Attributes)
                {
                    // The first "Device" attribute selects the device profile, and the return
                    // skips the default profile below.
                    if (attr == "Device")
                    {
                        SetProfile(new DeviceSearchProfile(
                            iThread,
                            iTagManager,
                            aState == EBusyState.None && iMediaEndpoint != null && iMediaEndpoint.SupportsSearch(),
                            iMediaEndpoint != null && !iMediaEndpoint.SupportsList()
                            )
                        );
                        return;
                    }
                }
            }
            SetProfile(new MyMusicSearchProfile(
                iThread, iTagManager,
                aState == EBusyState.None && iMediaEndpoint != null && iMediaEndpoint.SupportsSearch(),
                iMediaEndpoint != null && !iMediaEndpoint.SupportsList()
                )
            );
        }

        /// <summary>
        /// The watchers are released before the base tile, the reverse of the order the other tiles
        /// here use. The disposed flag skips the watcher disposals on any later call.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherHasRoom.Dispose();
                    iWatcherPlaylistEnabled.Dispose();
                    iWatcherMediaServer.Dispose();
                    iWatcherMusicEndpoint.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public const string kSettingsId = "My Music";
        protected readonly ITagManager  iTagManager;
        /// <summary>
        /// Protected and writable so derived tiles can use the current endpoint. It is null until
        /// the endpoint watcher reports.
        /// </summary>
        protected IProxyMediaEndpoint             iMediaEndpoint;
        private readonly IDisposable    iWatcherMediaServer;
        private readonly IDisposable    iWatcherHasRoom;
        private readonly IDisposable    iWatcherPlaylistEnabled;
        private readonly IDisposable    iWatcherMusicEndpoint;

        private bool                    iMediaServerPresent;
        private bool                    iPlaylistEnabled;
        private bool                    iHasRoom;
        private bool                    disposed;
    }
}
