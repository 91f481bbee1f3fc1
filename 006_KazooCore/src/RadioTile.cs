/*
 * Keeps a radio tile's busy flags, enabled state and displayed title in step with three watched
 * values: room presence, whether the radio source is enabled, and the radio source's name. The two
 * boolean watchers feed UpdateBusyState, which enables the tile only when both conditions hold.
 * The name watcher does not touch the busy state. It only replaces the title, falling back to the
 * title passed to the constructor.
 */
using System;
using CyreTro.Os.App;
using Kazoo.Core.Models;
using meldaTo;

namespace Kazoo.Core
{
    public class RadioTile : BrowsableTile
    {
        public RadioTile(
            IWatchableThread aThread,
            string                  aTitle,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchableRadioEnabled,
            IWatchable<string>      aWatchableRadioName,
            ILog                    aLog
            )
            : base(
                aThread,
                kSettingsId,
                kSettingsId,
                aTitle,
                string.Empty,
                ETileType.ERadio,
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

            iWatcherHasRadioSource = WatcherExtensions.CreateWatcher(
                aWatchableRadioEnabled,
                (radioEnabled) =>
                {
                    iHasRadioSource = radioEnabled;
                    UpdateBusyState();
                }
            );

            // A null, empty or whitespace-only name restores the constructor's title, so a blank
            // name never replaces it. For example, "  " shows aTitle, while "Kitchen" replaces it.
            iWatcherName = WatcherExtensions.CreateWatcher(
                aWatchableRadioName,
                (name) =>
                {
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        iTitle.Update(aTitle);
                    }
                    else
                    {
                        iTitle.Update(name);
                    }
                }
            );
        }

        /// <summary>
        /// With no room and no radio source both flags are set: SelectedRoomUnavailable |
        /// RadioSourceUnavailable.
        /// </summary>
        private EBusyState GetBusyState()
        {
            EBusyState busyState = EBusyState.None;

            if (!iHasRoom)
            {
                busyState |= EBusyState.SelectedRoomUnavailable;
            }

            if (!iHasRadioSource)
            {
                busyState |= EBusyState.RadioSourceUnavailable;
            }

            return busyState;
        }

        private void UpdateBusyState()
        {
            EBusyState busyState = GetBusyState();
            SetBusyState(busyState);
            SetEnabled(busyState == EBusyState.None);
        }

        /// <summary>
        /// All three watchers, including the name watcher, are released once, after the base tile.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherHasRadioSource.Dispose();
                    iWatcherHasRoom.Dispose();
                    iWatcherName.Dispose();
                }
            }
        }

        public const string kSettingsId = "Radio";
        private IDisposable             iWatcherHasRadioSource;
        private IDisposable             iWatcherHasRoom;
        private IDisposable             iWatcherName;

        private bool                    iHasRoom;
        private bool                    iHasRadioSource;

        private bool                    disposed;
    }
}
