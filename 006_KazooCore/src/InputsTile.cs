/*
 * Keeps an inputs tile's busy flags and enabled state in step with two watched booleans: whether a
 * room is selected and whether external inputs are enabled. Each watcher callback stores its value
 * and recomputes the state through UpdateBusyState. UpdateBusyState adds one flag for each missing
 * condition and enables the tile only when no flag is set. Dispose releases both watchers once,
 * after the base tile has been disposed.
 */
using System;
using CyreTro.Os.App;
using Kazoo.Core.Models;

using meldaTo;
using Newtonsoft.Json.Linq;

namespace Kazoo.Core
{
    public class InputsTile : BrowsableTile
    {
        /// <summary>
        /// Passes kSettingsId as both of the first two identifiers and an empty subtitle to the
        /// base tile, so every inputs tile shares one id.
        /// </summary>
        public InputsTile(
            IWatchableThread aThread,
            string                  aTitle,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchableInputsEnabled,
            ILog                    aLog
            )
            : base(
                aThread,
                kSettingsId,
                kSettingsId,
                aTitle,
                string.Empty,
                ETileType.EInputs,
                aLog
            )
        {
            iWatcherHasRoom = WatcherExtensions.CreateWatcher(
                aWatchableHasRoom,
                (hasRoom) =>
                {
                    iHasRoom = hasRoom;
                    UpdateBusyState();
                }
            );

            iWatcherInputsEnabled = WatcherExtensions.CreateWatcher(
                aWatchableInputsEnabled,
                (enabled) =>
                {
                    iHasExternalInputs = enabled;
                    UpdateBusyState();
                }
            );
        }

        /// <summary>
        /// Flags combine rather than replace each other: with no room and no inputs the result is
        /// SelectedRoomUnavailable | NoExternalInputs.
        /// </summary>
        private EBusyState GetBusyState()
        {
            EBusyState busyState = EBusyState.None;

            if (!iHasRoom)
            {
                busyState |= EBusyState.SelectedRoomUnavailable;
            }

            if (!iHasExternalInputs)
            {
                busyState |= EBusyState.NoExternalInputs;
            }

            return busyState;
        }

        /// <summary>
        /// The busy state is published before the enabled flag, and the tile is enabled only when
        /// GetBusyState returns None.
        /// </summary>
        private void UpdateBusyState()
        {
            var busyState = GetBusyState();
            SetBusyState(busyState);
            SetEnabled(busyState == EBusyState.None);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // The disposed flag keeps a second Dispose(true) from disposing the watchers
                // again.
                if (!disposed)
                {
                    disposed = true;
                    iWatcherInputsEnabled.Dispose();
                    iWatcherHasRoom.Dispose();
                }
            }
        }

        public const string kSettingsId = "Inputs";

        private readonly IDisposable    iWatcherInputsEnabled;
        private readonly IDisposable    iWatcherHasRoom;

        /// <summary>
        /// Both fields start false, so any busy state computed before their watchers report has
        /// both flags set.
        /// </summary>
        private bool                    iHasRoom;
        private bool                    iHasExternalInputs;
        private bool                    disposed;
    }
}
