/*
 * Reflects the state of pins in a Pins tile, using the selected-room watchable and the pins
 * manager's State watchable. Unlike the other tiles, the busy state and the enabled flag are
 * computed separately. The busy state shows at most one flag, and the enabled flag follows only
 * the manager's Available value. Dispose releases both watchers once, after the base.
 */
using System;
using CyreTro.Os.App;
using Kazoo.Core.Models;
using meldaTo;
using Kazoo.Core.Pins;

namespace Kazoo.Core
{
    public class PinsTile : BrowsableTile
    {
        public PinsTile(
            IWatchableThread thread,
            IWatchable<bool> watchableHasRoom,
            IPinsManager pinsManager,
            ILog log
            )
            : base(
                thread,
                kSettingsId,
                kSettingsId,
                kSettingsId,
                string.Empty,
                ETileType.EPins,
                log
            )
        {
            // Explicit starting values: while hasRoom is false, UpdateBusyState reports
            // SelectedRoomUnavailable until the room watcher says otherwise.
            hasRoom = false;
            pinsAvailable = false;
            pinsSubscribing = false;

            hasRoomWatcher = WatcherExtensions.CreateWatcher(
                watchableHasRoom,
                (hasRoom) =>
                {
                    this.hasRoom = hasRoom;
                    UpdateBusyState();
                }
            );

            // Copies both fields of one pins state value before recomputing, so the busy flag and
            // the enabled flag come from the same value.
            enabledWatcher = WatcherExtensions.CreateWatcher(
                pinsManager.State,
                (pinsState) =>
                {
                    pinsAvailable = pinsState.Available;
                    pinsSubscribing = pinsState.Subscribing;
                    UpdateBusyState();
                }
            );
        }

        /// <summary>
        /// The else gives the missing room priority: with no room and pins still subscribing, only
        /// SelectedRoomUnavailable is set, and Loading shows only when a room exists. The tile can
        /// be enabled while busy, because pinsAvailable alone decides the enabled flag.
        /// </summary>
        private void UpdateBusyState()
        {
            var busyState = EBusyState.None;

            if (!hasRoom)
            {
                busyState |= EBusyState.SelectedRoomUnavailable;
            }
            else if (pinsSubscribing)
            {
                busyState |= EBusyState.Loading;
            }

            SetBusyState(busyState);
            SetEnabled(pinsAvailable);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    enabledWatcher.Dispose();
                    hasRoomWatcher.Dispose();
                }
            }
        }

        public const string kSettingsId = "Pins";

        private readonly IDisposable hasRoomWatcher;
        private readonly IDisposable enabledWatcher;
        private bool                disposed;

        private bool                hasRoom;
        private bool                pinsAvailable;
        private bool                pinsSubscribing;
    }
}
