/*
 * Turns the current room, the music endpoint and the house state into watchable flags, names and
 * input lists, and hands them all to one StandardTiles instance, which builds and selects the
 * tiles. Every IStandardTiles member forwards to that instance. The constructor creates the
 * watchers before StandardTiles because StandardTiles takes their watchables as arguments. Dispose
 * releases StandardTiles first, then the watchers and subscriptions that feed it.
 */
using System;
using System.Collections.Generic;
using Kazoo.Core.Pins;
using telreRen;
using meldaTo;
using CyreTro.Os.App;
using StreamingService;

namespace Kazoo.Core
{
    public class ModelStandardTiles : IStandardTiles
    {
        /// <summary>
        /// Receives every IStandardTiles call. It is built last in the constructor from the
        /// watchables below.
        /// </summary>
        private readonly StandardTiles iStandardTiles;
        private readonly SourceEnabledWatcher iPlaylistEnabledWatcher;
        private readonly SourceEnabledWatcher iSingleEnabledWatcher;
        private readonly SourceEnabledWatcherRadio iRadioEnabledWatcher;
        private readonly SpotifyWatcher iSpotifyWatcher;
        /// <summary>
        /// Both RoomInputs watch the same room with different selectors. Only HasInputs of the
        /// unconfigured set and Inputs of the configured set are passed on.
        /// </summary>
        private readonly RoomInputs iUnconfiguredInputsEnabledWatcher;
        private readonly RoomInputs iConfiguredInputsEnabledWatcher;
        /// <summary>
        /// Starts false and changes only through the music endpoint subscription.
        /// </summary>
        private readonly Watchable<bool> iHasMediaEndpoint;
        /// <summary>
        /// Starts false and changes only through the room subscription.
        /// </summary>
        private readonly Watchable<bool> iWatchableHasRoom;
        private readonly IDisposable iWatcherMedia;
        private readonly IDisposable iWatcherHasRoom;

        public ModelStandardTiles(IWatchableThread aThread,
            IStreamingService aTidalService,
            IStreamingService aQobuzService,
            IStreamingService aTuneInService,
            IStreamingService aLorvoNorService,
            IStreamingService aDeezerService,
            IStreamingService aRalvivelRadioService,
            IStandardHouse aHouse,
            IPlaylistManager aPlaylistManager,
            IModelStandardMedia aMedia,
            IWatchable<IModelRoom> aRoom,
            ITagManager aTagManager,
            IAppSettings aSettings,
            ILog aLog,
            IPinsManager pinsManager)
        {
            iUnconfiguredInputsEnabledWatcher = new RoomInputs(aThread, aRoom, aLog, x => x.Unconfigured);
            iConfiguredInputsEnabledWatcher = new RoomInputs(aThread, aRoom, aLog, x => x.Configured);
            // Each factory lambda builds a per-room watcher for the room held in aRoom.
            iPlaylistEnabledWatcher = new SourceEnabledWatcher(aThread, aRoom, r => new StandardRoomWatcherMusic(r, aLog));
            iSingleEnabledWatcher =  new SourceEnabledWatcher(aThread, aRoom, r => new StandardRoomWatcherSingle(r, aLog));
            iRadioEnabledWatcher = new SourceEnabledWatcherRadio(aThread, aRoom, r => new StandardRoomWatcherRadio(r, aLog));
            iHasMediaEndpoint = new Watchable<bool>(aThread, "hasmediaendpoint", false);
            iWatchableHasRoom = new Watchable<bool>(aThread, "hasroom", false);

            iSpotifyWatcher = new SpotifyWatcher(aThread, aRoom, aLog);

            // The flag is true only when the endpoint is enabled and also present. For example,
            // Enabled true with a null Endpoint gives false.
            iWatcherMedia = aMedia.MusicEndpoint.CreateWatcher(e =>
            {
                iHasMediaEndpoint.Update(e.Enabled && e.Endpoint != null);
            });

            // The room watchable can hold null or a model whose Room is null, and either case
            // gives false.
            iWatcherHasRoom = aRoom.CreateWatcher(room =>
            {
                iWatchableHasRoom.Update(room != null && room.Room != null);
            });

            // Every watcher, watchable and subscription must already exist here, because
            // StandardTiles reads them as it is built.
            iStandardTiles = new StandardTiles(aThread, aTidalService, aQobuzService, aTuneInService, aLorvoNorService, aDeezerService, aRalvivelRadioService, 
                aPlaylistManager, iWatchableHasRoom, iUnconfiguredInputsEnabledWatcher.HasInputs, iPlaylistEnabledWatcher.Enabled, iRadioEnabledWatcher.Enabled, iRadioEnabledWatcher.Name,
                iSpotifyWatcher.Name, iSingleEnabledWatcher.Enabled, aHouse.HasMultiroom, aPlaylistManager.Available, iHasMediaEndpoint, iSpotifyWatcher.SourcePreset, aMedia,
                iConfiguredInputsEnabledWatcher.Inputs, aTagManager, aSettings, aLog, pinsManager);
        }

        #region Implementation of IStandardTiles

        public IEnumerable<IBrowsableTile> Tiles
        {
            get { return iStandardTiles.Tiles; }
        }

        public IWatchableOrdered<ITile> EnabledTiles
        {
            get { return iStandardTiles.EnabledTiles; }
        }

        public IWatchable<INullableValue<IBrowsableTile>> SelectedTile
        {
            get { return iStandardTiles.SelectedTile; }
        }

        public void Select(ITile aTile)
        {
            iStandardTiles.Select(aTile);
        }

        #endregion

        /// <summary>
        /// StandardTiles goes first because it consumes the watchables below. Each subscription is
        /// released before the watchable it updates, so iWatcherMedia comes before
        /// iHasMediaEndpoint and iWatcherHasRoom before iWatchableHasRoom.
        /// </summary>
        public void Dispose()
        {
            iStandardTiles.Dispose();
            iWatcherMedia.Dispose();
            iHasMediaEndpoint.Dispose();
            iUnconfiguredInputsEnabledWatcher.Dispose();
            iConfiguredInputsEnabledWatcher.Dispose();
            iPlaylistEnabledWatcher.Dispose();
            iSingleEnabledWatcher.Dispose();
            iRadioEnabledWatcher.Dispose();
            iWatcherHasRoom.Dispose();
            iWatchableHasRoom.Dispose();
            iSpotifyWatcher.Dispose();
        }
    }
}
