/*
 * Concrete streaming service tiles built on StreamingServiceTile. Each passes a fixed id string,
 * its own kSettingsId and an endpoint type to the base, and supplies the search profile the base
 * asks for through UpdateSearchProfile. The Deezer, ralvivel radio, TIDAL and Qobuz tiles differ
 * only in id, settings id, endpoint type and profile class. The LorvoNor and TuneIn tiles also
 * watch a single-source flag and add SingleSourceUnavailable to the base busy flags. LorvoNor
 * always sets an unavailable search profile.
 */
using System;
using StreamingService;
using CyreTro.Os.App;
using Kazoo.Core.Messages;

using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;
using meldaTo;
using Kazoo.Core.Models;

namespace Kazoo.Core
{
    /// <summary>
    /// Uses "deezer.com" as its id and builds a DeezerSearchProfile whose availability follows the
    /// base's aAvailable argument.
    /// </summary>
    public class DeezerTile : StreamingServiceTile
    {
        public DeezerTile(
            IWatchableThread        thread,
            string                  title,
            IStreamingService       service,
            IWatchable<bool>        watchableHasRoom,
            IWatchable<bool>        watchablePlaylistEnabled,
            ITagManager             tagManager,
            ILog                    log
            )
            : base(
                thread,
                "deezer.com",
                kSettingsId,
                title,
                service,
                watchableHasRoom,
                watchablePlaylistEnabled,
                Kazoo.Core.Models.MediaEndpointType.Deezer,
                log
            )
        {
            // Stored after the base constructor has run. The base defers its busy-state updates
            // onto the thread, so this field is set before UpdateSearchProfile first reads it.
            this.tagManager = tagManager;
        }

        /// <summary>
        /// Called by the base only on its first update or when the busy state changes, so a new
        /// profile object is not built on every watcher callback. aAvailable is true only when no
        /// busy flag is set.
        /// </summary>
        protected override void UpdateSearchProfile(bool aAvailable)
        {
            SetProfile(new DeezerSearchProfile(iThread, tagManager, aAvailable));
        }

        public const string kSettingsId = "Deezer";

        private readonly ITagManager tagManager;
    }

    /// <summary>
    /// ralvivel radio tile. It passes MediaEndpointType.Deezer as its endpoint type.
    /// </summary>
    public class RalvivelRadioTile : StreamingServiceTile
    {
        public RalvivelRadioTile(
            IWatchableThread        thread,
            string                  title,
            IStreamingService       service,
            IWatchable<bool>        watchableHasRoom,
            IWatchable<bool>        watchablePlaylistEnabled,
            ITagManager             tagManager,
            ILog                    log
            )
            : base(
                thread,
                "ralvivel.radio",
                kSettingsId,
                title,
                service,
                watchableHasRoom,
                watchablePlaylistEnabled,
                Kazoo.Core.Models.MediaEndpointType.Deezer,
                log
            )
        {
            this.tagManager = tagManager;
        }

        protected override void UpdateSearchProfile(bool aAvailable)
        {
            // Availability is passed through unchanged from the base, where it is true only when
            // the busy state is None.
            SetProfile(new RalvivelRadioSearchProfile(iThread, tagManager, aAvailable));
        }

        public const string kSettingsId = "ralvivel Radio";

        private readonly ITagManager tagManager;
    }

    /// <summary>
    /// Id "tidal" and endpoint type Tidal; otherwise it has the same shape as the Deezer tile.
    /// </summary>
    public class TidalTile : StreamingServiceTile
    {
        public TidalTile(
            IWatchableThread        aThread,
            string                  aTitle,
            IStreamingService       aStreamingService,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchablePlaylistEnabled,
            ITagManager             aTagManager,
            ILog                    aLog
            )
            : base(
                aThread,
                "tidal",
                kSettingsId,
                aTitle,
                aStreamingService,
                aWatchableHasRoom,
                aWatchablePlaylistEnabled,
                Kazoo.Core.Models.MediaEndpointType.Tidal,
                aLog
            )
        {
            iTagManager = aTagManager;
        }

        protected override void UpdateSearchProfile(bool aEnabled)
        {
            // aEnabled is true only when the base busy state is None, so TIDAL search is off
            // whenever any flag is set.
            SetProfile(new TidalSearchProfile(iThread, iTagManager, aEnabled));
        }

        public const string kSettingsId = "TIDAL";

        private readonly ITagManager    iTagManager;
    }

    /// <summary>
    /// Id "qobuz" and endpoint type Qobuz, with a QobuzSearchProfile built the same way as the
    /// other service profiles.
    /// </summary>
    public class QobuzTile : StreamingServiceTile
    {
        public QobuzTile(
            IWatchableThread        aThread,
            string                  aTitle,
            IStreamingService       aStreamingService,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchablePlaylistEnabled,
            ITagManager             aTagManager,
            ILog                    aLog
            )
            : base(
                aThread,
                "qobuz",
                kSettingsId,
                aTitle,
                aStreamingService,
                aWatchableHasRoom,
                aWatchablePlaylistEnabled,
                Kazoo.Core.Models.MediaEndpointType.Qobuz,
                aLog
            )
        {
            iTagManager = aTagManager;
        }

        protected override void UpdateSearchProfile(bool aEnabled)
        {
            // The profile is rebuilt only when the base reports a busy state change or on its
            // first update.
            SetProfile(new QobuzSearchProfile(iThread, iTagManager, aEnabled));
        }

        public const string kSettingsId = "Qobuz";

        private readonly ITagManager    iTagManager;
    }

    /// <summary>
    /// LorvoNor also needs the single source, which adds SingleSourceUnavailable to the busy
    /// flags. Search is always unavailable, whatever the state.
    /// </summary>
    public class LorvoNorTile : StreamingServiceTile
    {
        public LorvoNorTile(
            IWatchableThread        aThread,
            string                  aTitle,
            IStreamingService       aStreamingService,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchablePlaylistEnabled,
            IWatchable<bool>        aWatchableSingleEnabled,
            ITagManager             aTagManager,
            ILog                    aLog
            )
            : base(
                aThread,
                "lorvonor",
                kSettingsId,
                aTitle,
                aStreamingService,
                aWatchableHasRoom,
                aWatchablePlaylistEnabled,
                Kazoo.Core.Models.MediaEndpointType.LorvoNor,
                aLog
            )
        {
            iTagManager = aTagManager;

            // iTagManager is assigned before this watcher is created. Unlike the base watchers,
            // this callback calls UpdateBusyState directly rather than through the thread's
            // Schedule.
            iWatcherSingleEnabled = WatcherExtensions.CreateWatcher(
                aWatchableSingleEnabled,
                (enabled) =>
                {
                    iSingleEnabled = enabled;
                    UpdateBusyState();
                }
            );
        }

        /// <summary>
        /// Ignores aEnabled and always installs an UnavailableSearchProfile, so search stays off
        /// even when the tile is enabled.
        /// </summary>
        protected override void UpdateSearchProfile(bool aEnabled)
        {
            SetProfile(new UnavailableSearchProfile(iThread));
        }

        /// <summary>
        /// Extends the base flags. Example: if everything is available but the single source is
        /// off, the result is SingleSourceUnavailable alone. UpdateEnabled does not accept that
        /// state, so the tile is disabled.
        /// </summary>
        protected override EBusyState GetBusyState()
        {
            var busyState = base.GetBusyState();

            if (!iSingleEnabled)
            {
                busyState |= EBusyState.SingleSourceUnavailable;
            }

            return busyState;
        }

        /// <summary>
        /// This disposed field is separate from the base's private one. The base runs first, then
        /// the single-source watcher is released once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherSingleEnabled.Dispose();
                }
            }
        }


        public const string kSettingsId = "LorvoNor";

        private readonly ITagManager iTagManager;
        private readonly IDisposable iWatcherSingleEnabled;

        /// <summary>
        /// False until the watcher reports, so any busy state computed before then includes
        /// SingleSourceUnavailable.
        /// </summary>
        private bool                iSingleEnabled;

        private bool                disposed;
    }

    public class TuneInTile : StreamingServiceTile
    {
        public TuneInTile(
            IWatchableThread        aThread,
            string                  aTitle,
            IStreamingService       aStreamingService,
            IWatchable<bool>        aWatchableHasRoom,
            IWatchable<bool>        aWatchablePlaylistEnabled,
            IWatchable<bool>        aWatchableSingleEnabled,
            ITagManager             aTagManager,
            ILog                    aLog
            )
            : base(
                aThread,
                "tunein",
                kSettingsId,
                aTitle,
                aStreamingService,
                aWatchableHasRoom,
                aWatchablePlaylistEnabled,
                Kazoo.Core.Models.MediaEndpointType.TuneIn,
                aLog
            )
        {
            iTagManager = aTagManager;

            // Same pattern as the LorvoNor tile: each change of the single source calls
            // UpdateBusyState directly.
            iWatcherSingleEnabled = WatcherExtensions.CreateWatcher(
                aWatchableSingleEnabled,
                (enabled) =>
                {
                    iSingleEnabled = enabled;
                    UpdateBusyState();
                }
            );
        }

        /// <summary>
        /// Unlike LorvoNor, TuneIn search follows the availability the base computes.
        /// </summary>
        protected override void UpdateSearchProfile(bool aEnabled)
        {
            SetProfile(new TuneInSearchProfile(iThread, iTagManager, aEnabled));
        }

        /// <summary>
        /// The flag is added after the base flags. With the service Busy and the single source off,
        /// the state is Loading | SingleSourceUnavailable, so UpdateEnabled keeps the tile
        /// disabled.
        /// </summary>
        protected override EBusyState GetBusyState()
        {
            var busyState = base.GetBusyState();

            if (!iSingleEnabled)
            {
                busyState |= EBusyState.SingleSourceUnavailable;
            }

            return busyState;
        }

        /// <summary>
        /// Uses its own disposed flag, separate from the base's, so the single-source watcher is
        /// released once after the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iWatcherSingleEnabled.Dispose();
                }
            }
        }

        public const string kSettingsId = "TuneIn";

        private readonly ITagManager iTagManager;
        private readonly IDisposable iWatcherSingleEnabled;

        private bool                iSingleEnabled;

        private bool                disposed;
    }
}
