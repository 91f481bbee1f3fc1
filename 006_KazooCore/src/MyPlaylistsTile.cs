/*
 * Tracks whether a My Playlists tile can be used from three watched booleans: room presence,
 * availability of the playlist manager, and whether the playlist source is enabled. Each watcher
 * stores its value and calls UpdateBusyState, which adds one busy flag for each missing condition.
 * The tile is enabled only when no flag is set. The endpoint is not cached: it is read from the
 * playlist manager on each access, and the endpoint type passed to the base is fixed to Playlists.
 */
using System;
using CyreTro.Os.App;
using Kazoo.Core.Models;

using telreRen;
using meldaTo;

namespace Kazoo.Core
{
    public class MyPlaylistsTile : MediaEndpointTile
    {
        public MyPlaylistsTile(
            IWatchableThread    aThread,
            string              aTitle,
            IPlaylistManager    aPlaylistManager,
            IWatchable<bool>    aWatchableHasRoom,
            IWatchable<bool>    aWatchablePlaylistsEnabled,
            IWatchable<bool>    aWatchablePlaylistSourceEnabled,
            ILog                aLog
            )
            : base(
                aThread,
                kSettingsId,
                kSettingsId,
                aTitle,
                string.Empty,
                MediaEndpointType.Playlists,
                ETileType.EMyPlaylists,
                aLog
            )
        {
            // The manager is kept only for the Endpoint property; the busy state is derived from
            // the watched booleans, not from the manager.
            iPlaylistManager = aPlaylistManager;

            iWatcherHasRoom = WatcherExtensions.CreateWatcher(
                aWatchableHasRoom,
                (hasRoom) =>
                {
                    iHasRoom = hasRoom;
                    UpdateBusyState();
                }
            );

            // Availability of local playlists comes from this watchable, not from querying the
            // manager directly.
            iWatcherPlaylistManagerAvailable = WatcherExtensions.CreateWatcher(
                aWatchablePlaylistsEnabled,
                (available) =>
                {
                    iPlaylistManagerAvailable = available;
                    UpdateBusyState();
                }
            );

            iWatcherPlaylistSourceEnabled = WatcherExtensions.CreateWatcher(
                aWatchablePlaylistSourceEnabled,
                (enabled) =>
                {
                    iPlaylistSourceEnabled = enabled;
                    UpdateBusyState();
                }
            );
        }

        public override IProxyMediaEndpoint Endpoint
        {
            get
            {
                // Read on each call, so it reflects whatever endpoint the manager holds at that
                // moment.
                return iPlaylistManager.MediaEndpoint;
            }
        }

        /// <summary>
        /// Example: a room is selected and the playlist source is enabled, but the manager is
        /// unavailable; this gives LocalPlaylistsUnavailable alone, and the tile is disabled.
        /// </summary>
        private EBusyState GetBusyState()
        {
            EBusyState busyState = EBusyState.None;

            if (!iHasRoom)
            {
                busyState |= EBusyState.SelectedRoomUnavailable;
            }

            if (!iPlaylistSourceEnabled)
            {
                busyState |= EBusyState.PlaylistSourceUnavailable;
            }

            if (!iPlaylistManagerAvailable)
            {
                busyState |= EBusyState.LocalPlaylistsUnavailable;
            }

            return busyState;
        }

        private void UpdateBusyState()
        {
            var busyState = GetBusyState();
            SetBusyState(busyState);
            SetEnabled(busyState == EBusyState.None);
        }

        /// <summary>
        /// Base disposal runs first, and the disposed flag keeps the three watchers from being
        /// disposed twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherPlaylistManagerAvailable.Dispose();
                    iWatcherPlaylistSourceEnabled.Dispose();
                    iWatcherHasRoom.Dispose();
                }
            }
        }

        public const string kSettingsId = "My Playlists";

        private readonly IDisposable    iWatcherPlaylistManagerAvailable;
        private bool                    iPlaylistManagerAvailable;
        private readonly IDisposable    iWatcherPlaylistSourceEnabled;
        private bool                    iPlaylistSourceEnabled;
        private readonly IDisposable    iWatcherHasRoom;

        private readonly IPlaylistManager   iPlaylistManager;

        private bool                iHasRoom;
        private bool                disposed;
    }
}
