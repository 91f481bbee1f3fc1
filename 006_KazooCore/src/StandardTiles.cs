/*
 * Builds and maintains the app's tile set: a list of browsable tiles for streaming services,
 * playlists, radio, inputs and optional pins, plus preset, Spotify and per-endpoint My Music tiles
 * added at runtime. All tiles go into one section-indexed collection (Pins, Standard, Presets,
 * Spotify) that tracks each tile's enabled state. Watchers rebuild the preset tiles when
 * configured inputs change, swap the Spotify tile when its source preset changes, and add or
 * remove My Music tiles as selected music endpoints come and go. Selection is published through a
 * watchable, persisted as a settings id, and can be requested by messenger; a request for a tile
 * that does not exist yet is held until the next preset rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

using CyreTro.Os.App;

using meldaTo;

using telreRen;
using StreamingService;
using Kazoo.Core.Models;
using Kazoo.Core.Pins;


namespace Kazoo.Core
{
    /// <summary>
    /// Registered as a watcher of the selected music endpoints at the end of the constructor and
    /// removed again in Dispose.
    /// </summary>
    public class StandardTiles : IStandardTiles, IUnorderedWatcher<Watchable<IMusicEndpoint>>
    {
        // Constants
        const string        kTileMyMusic = "tile_my_music";
        /// <summary>
        /// Keys passed to the localised text provider together with an English fallback title.
        /// </summary>
        const string        kTileMyPlaylists = "tile_my_playlists";
        const string        kTileRadio = "tile_radio";
        const string        kTileMultiroom = "tile_multiroom";
        const string        kTileInputs = "tile_inputs";

        //Members
        readonly IWatchableThread                       iThread;

        readonly IWatchable<bool>                       iWatchableHasRoom;
        readonly IWatchable<bool>                       iPlaylistSourceEnabled;

        /// <summary>
        /// Holds the fixed browsable tiles, and My Music tiles appended by UnorderedAdd. Preset and
        /// Spotify tiles are never in it. Select asserts that a browsable tile is a member.
        /// </summary>
        readonly IList<BrowsableTile>                   iBrowsableTiles;
        readonly ITagManager                            iTagManager;
        readonly ILog                                   iLog;

        readonly IWatchable<bool>                       iHasMediaEndpoint;
        /// <summary>
        /// Not readonly because the configured-inputs watcher replaces the whole list on every
        /// change.
        /// </summary>
        IList<InputTile>                                iPresetTiles;
        readonly OrderedEnableDisableCollectionWithSectionIndexing<ITile>  iOrderedTileCollections;
        /// <summary>
        /// May hold an empty value when the persisted tile id matches no tile, or when the selected
        /// My Music tile is removed.
        /// </summary>
        readonly Watchable<INullableValue<IBrowsableTile>>   iSelectedTile;
        /// <summary>
        /// Cast to uint and passed as the section index, so the declared order Pins, Standard,
        /// Presets, Spotify is the order the sections are indexed in.
        /// </summary>
        enum ESectionIndex
        {
            Pins = 0,
            Standard,
            Presets,
            Spotify
        }
        /// <summary>
        /// One disposable per default tile, from the watcher on that tile's Enabled value.
        /// </summary>
        readonly IList<IDisposable>                     iTileWatchers;

        readonly IAppSettings                           iSettings;
        readonly MvxSubscriptionToken                   iMessageTileRequestToken;
        /// <summary>
        /// A tile id from a select request that matched no tile. The next preset rebuild consumes
        /// it, and Select clears it.
        /// </summary>
        string                                          iLastRequestedPreset;

        readonly IDisposable                            iConfiguredInputsWatcher;
        readonly IDisposable                            iSpotifyWatcher;
        SpotifyTile                                     iSpotifyTile;
        
        readonly IModelStandardMedia                    iModelMedia;

        /// <summary>
        /// Resolved as a field initialiser, so it is available before the constructor body builds
        /// the tile titles.
        /// </summary>
        ILocalisedTextProvider iTextProvider = Mvx.Resolve<ILocalisedTextProvider>();

        /// <summary>
        /// Checked by the scheduled message handler, because a message can be handled after Dispose
        /// has run.
        /// </summary>
        bool                                            iDisposed;


        public StandardTiles(
            IWatchableThread aThread,
            IStreamingService aTidalService,
            IStreamingService aQobuzService,
            IStreamingService aTuneInService,
            IStreamingService aLorvoNorService,
            IStreamingService aDeezerService,
            IStreamingService aRalvivelRadioService,
            IPlaylistManager aPlaylistManager,
            IWatchable<bool> aWatchableHasRoom,
            IWatchable<bool> aInputsEnabled,
            IWatchable<bool> aPlaylistSourceEnabled,
            IWatchable<bool> aRadioSourceEnabled,
            IWatchable<string> aRadioSourceName,
            IWatchable<string> aSpotifySourceName,
            IWatchable<bool> aSingleSourceEnabled,
            IWatchable<bool> aMultiroomEnabled,
            IWatchable<bool> aPlaylistManagerEnabled,
            IWatchable<bool> aHasMediaEndpoint,
            IWatchable<INullableMediaPreset> aSpotifySourcePreset,
            IModelStandardMedia aModelMedia,
            IWatchableOrdered<IMediaPreset> aConfiguredInputs,
            ITagManager aTagManager,
            IAppSettings aSettings,
            ILog aLog,
            IPinsManager pinsManager)
        {
            iThread = aThread;
            iWatchableHasRoom = aWatchableHasRoom;
            iPlaylistSourceEnabled = aPlaylistSourceEnabled;
            iTagManager = aTagManager;
            iLog = aLog;
            iHasMediaEndpoint = aHasMediaEndpoint;
            iSettings = aSettings;
            iModelMedia = aModelMedia;

            // AddDefaultTiles adds these tiles to the collection in this list order.
            iBrowsableTiles = new List<BrowsableTile>
            {
                new TidalTile(aThread, "TIDAL", aTidalService, aWatchableHasRoom, aPlaylistSourceEnabled,
                    aTagManager, aLog),
                new QobuzTile(aThread, "Qobuz", aQobuzService, aWatchableHasRoom, aPlaylistSourceEnabled,
                    aTagManager, aLog),
                new TuneInTile(aThread, "TuneIn", aTuneInService, aWatchableHasRoom, aPlaylistSourceEnabled,
                   aSingleSourceEnabled,
                    aTagManager, aLog),
                new LorvoNorTile(aThread, "LorvoNor", aLorvoNorService, aWatchableHasRoom, aPlaylistSourceEnabled,
                    aSingleSourceEnabled,
                    aTagManager, aLog),
            };

            // The Deezer and radio tiles exist only when the feature toggle is on.
            if (Mvx.Resolve<FeatureToggles>().EnableRalvivel)
            {
                iBrowsableTiles.Add(new DeezerTile(aThread, "Deezer", aDeezerService, aWatchableHasRoom,
    aPlaylistSourceEnabled,
    aTagManager, aLog));
                iBrowsableTiles.Add(new RalvivelRadioTile(aThread, "ralvivel Radio", aRalvivelRadioService, aWatchableHasRoom,
                    aRadioSourceEnabled,
                    aTagManager, aLog));
            }

            iBrowsableTiles.Add(new MyPlaylistsTile(aThread, iTextProvider.Text(kTileMyPlaylists, "My Playlists"), aPlaylistManager, aWatchableHasRoom,
                aPlaylistManagerEnabled,
                aPlaylistSourceEnabled, aLog));
            iBrowsableTiles.Add(new RadioTile(aThread, iTextProvider.Text(kTileRadio, "My Radio"), aWatchableHasRoom, aRadioSourceEnabled, aRadioSourceName, aLog));
            iBrowsableTiles.Add(new InputsTile(aThread, iTextProvider.Text(kTileInputs, "Inputs"), aWatchableHasRoom, aInputsEnabled, aLog));

            // Inserted after all other tiles so it ends up at index 0. AddDefaultTiles places the
            // tile whose Id is "Pins" in the Pins section.
            if (PinsManager.PinsFeatureEnabled)
            {
                // treat pins as first standard tile
                iBrowsableTiles.Insert(0, new PinsTile(aThread, aWatchableHasRoom, pinsManager, aLog));
            }

            iPresetTiles = new List<InputTile>();
            iOrderedTileCollections = new OrderedEnableDisableCollectionWithSectionIndexing<ITile>(aThread, aLog);

            // Restores the selection from the persisted settings id. The result is null when no
            // fixed tile matches.
            var defaultSelectedTile = iBrowsableTiles.FirstOrDefault(t => t.SettingsId == iSettings.SelectedTile);
            iSelectedTile = new Watchable<INullableValue<IBrowsableTile>>(
                aThread, "selectedtile",
                new NullableValue<IBrowsableTile>(defaultSelectedTile));

            iTileWatchers = new List<IDisposable>();

            // Must run after iSelectedTile and iTileWatchers exist, because the enabled watchers
            // it creates read and write both.
            AddDefaultTiles();
            // Builds a fresh InputTile for each preset and swaps the field before updating the
            // collection. Old tiles are disposed only after UpdatePresetTiles has removed them, so
            // the collection never holds a disposed tile.
            iConfiguredInputsWatcher = aConfiguredInputs.CreateWatcher(presets =>
                {
                    IList<InputTile> oldPresets = iPresetTiles;
                    var newPresets = new List<InputTile>();
                    foreach (var preset in presets)
                    {
                        newPresets.Add(new InputTile(aThread, preset, aTagManager, aLog, pinsManager));
                    }
                    iPresetTiles = newPresets;
                    UpdatePresetTiles(newPresets, oldPresets);

                    foreach (var inputTile in oldPresets)
                    {
                        inputTile.Dispose();
                    }
                    oldPresets.Clear();
                });

            // Always removes the current Spotify tile first, so at most one exists and
            // AddSpotifyTile's assertion holds.
            iSpotifyWatcher = aSpotifySourcePreset.CreateWatcher(preset =>
                {
                    RemoveSpotifyTile();
                    if (preset.HasValue)
                    {
                        AddSpotifyTile(preset.Value, aSpotifySourceName);
                    }
                });

            // The subscription fires on the main thread and the work is rescheduled onto the
            // watchable thread, where the collection is used. Ids are compared case-insensitively.
            // An unmatched id is stored for UpdatePresetTiles.
            iMessageTileRequestToken = Mvx.Resolve<IMvxMessenger>().SubscribeOnMainThread<MessageRequestSelectTile>(message =>
            {
                aThread.Schedule(() =>
                {
                    if (!iDisposed)
                    {
                        var tile = iOrderedTileCollections.Find(t => t.SettingsId.ToLowerInvariant() == message.Tile.ToLowerInvariant());
                        if (tile != null)
                        {
                            Select(tile);
                        }
                        else
                        {
                            iLastRequestedPreset = message.Tile;
                        }
                    }
                });
            });

            // Registered last, so endpoint callbacks see every field already initialised.
            iModelMedia.SelectedMusicEndpoints.AddWatcher(this);
        }

        /// <summary>
        /// Does nothing when there is no Spotify tile. The tile is removed from the collection
        /// before it is disposed.
        /// </summary>
        void RemoveSpotifyTile()
        {
            if (iSpotifyTile != null)
            {
                iOrderedTileCollections.Remove(iSpotifyTile);
                iSpotifyTile.Dispose();
                iSpotifyTile = null;
            }
        }

        /// <summary>
        /// Callers must call RemoveSpotifyTile first. The tile is added enabled in its own Spotify
        /// section.
        /// </summary>
        void AddSpotifyTile(IMediaPreset aSourcePreset, IWatchable<string> aName)
        {
            Do.Assert(iSpotifyTile == null);
            Do.Assert(aSourcePreset != null);
            iSpotifyTile = new SpotifyTile(iThread, "Spotify", aName, aSourcePreset, iLog);
            iOrderedTileCollections.Add(iSpotifyTile, true, (uint)ESectionIndex.Spotify);
        }

        /// <summary>
        /// Each tile starts disabled, and its Enabled watcher then toggles it. If nothing is
        /// selected yet, a tile whose settings id matches the persisted one becomes selected when
        /// its enabled state is reported.
        /// </summary>
        void AddDefaultTiles()
        {
            foreach (BrowsableTile tile in iBrowsableTiles)
            {
                uint sectionIndex = tile.Id == "Pins" ? (uint)ESectionIndex.Pins : (uint)ESectionIndex.Standard;
                iOrderedTileCollections.Add(tile, false, sectionIndex);
                iTileWatchers.Add(tile.Enabled.CreateWatcher(enabled =>
                {
                    iOrderedTileCollections.SetEnabled(tile, enabled);
                    if (!iSelectedTile.Value.HasValue && tile.SettingsId == iSettings.SelectedTile)
                    {
                        iSelectedTile.Update(new NullableValue<IBrowsableTile>(tile));
                    }
                }));

                // The selected flag follows the persisted id whether or not the tile is enabled.
                tile.SetSelected(tile.SettingsId == iSettings.SelectedTile);
            }
        }

        /// <summary>
        /// The old tiles are copied with ToArray before removal. All of them are removed before any
        /// new tile is added. A pending request plays the first matching new tile. The request is
        /// cleared after the loop even without a match, so it survives only one rebuild. For
        /// example, a request for "analog1" with no tile is stored; if the next list holds
        /// "Analog1", that tile plays.
        /// </summary>
        void UpdatePresetTiles(IEnumerable<IPresetTile> aNewPresetTiles, IEnumerable<IPresetTile> aOldPresetTiles)
        {
            var oldArray = aOldPresetTiles.ToArray();

            foreach (var tile in oldArray)
            {
                iOrderedTileCollections.Remove(tile);
            }

            foreach (var tile in aNewPresetTiles)
            {
                iOrderedTileCollections.Add(tile, true, (uint)ESectionIndex.Presets);

                if (iLastRequestedPreset != null && tile.SettingsId.ToLowerInvariant() == iLastRequestedPreset.ToLowerInvariant())
                {
                    tile.Play();
                    iLastRequestedPreset = null;
                }
            }

            iLastRequestedPreset = null;
        }



        /// <summary>
        /// Asserts it is called only once. iDisposed is set first so queued message handlers become
        /// no-ops. The endpoint watcher is removed before tiles are disposed, and the Spotify tile
        /// is removed before its watcher is dropped. Tiles are disposed before the collection and
        /// the selection watchable.
        /// </summary>
        public void Dispose()
        {
            Do.Assert(!iDisposed);
            iDisposed = true;

            iModelMedia.SelectedMusicEndpoints.RemoveWatcher(this);

            RemoveSpotifyTile();

            iSpotifyWatcher.Dispose();
            iConfiguredInputsWatcher.Dispose();
            foreach (IDisposable watcher in iTileWatchers)
            {
                watcher.Dispose();
            }
            iTileWatchers.Clear();

            foreach (BrowsableTile tile in iBrowsableTiles)
            {
                tile.Dispose();
            }
            iBrowsableTiles.Clear();

            foreach (InputTile inputTile in iPresetTiles)
            {
                inputTile.Dispose();
            }
            iPresetTiles.Clear();

            iOrderedTileCollections.Dispose();
            iSelectedTile.Dispose();

            iMessageTileRequestToken.Dispose();
        }
        
        /// <summary>
        /// Returns the live list, which later includes My Music tiles added by UnorderedAdd.
        /// </summary>
        public IEnumerable<IBrowsableTile> Tiles
        {
            get { return iBrowsableTiles; }
        }

        /// <summary>
        /// Every tile in section order, including disabled ones.
        /// </summary>
        public IWatchableOrdered<ITile> AllTiles
        {
            get { return iOrderedTileCollections.AllItems; }
        }

        /// <summary>
        /// Only the tiles currently marked enabled.
        /// </summary>
        public IWatchableOrdered<ITile> EnabledTiles
        {
            get { return iOrderedTileCollections.EnabledItems; }
        }

        public IWatchable<INullableValue<IBrowsableTile>> SelectedTile
        {
            get { return iSelectedTile; }
        }

        /// <summary>
        /// Clears any pending request first. For a browsable tile, a My Music tile with a non-empty
        /// id switches the media model's endpoint. The tile is then marked as the only selected
        /// one, its settings id is persisted and the selection is published. Any other tile is
        /// expected to be a preset and is played.
        /// </summary>
        public void Select(ITile aTile)
        {
            iLastRequestedPreset = null;

            if (aTile is IBrowsableTile)
            {
                Do.Assert(iBrowsableTiles.Contains(aTile));
                IBrowsableTile browsableTile = (IBrowsableTile)aTile;

                if (aTile is IMyMusicTile)
                {
                    var myMusicTile = aTile as IMyMusicTile;
                    var modelId = myMusicTile.Id;
                    if (!string.IsNullOrEmpty(modelId))
                    {
                        iModelMedia.SetMusicEndpoint( myMusicTile.Id );
                    }
                }

                foreach (BrowsableTile tile in iBrowsableTiles)
                {
                    tile.SetSelected(tile == browsableTile);
                }
                iSettings.SelectedTile = browsableTile.SettingsId;
                iSelectedTile.Update(new NullableValue<IBrowsableTile>(browsableTile));
            }
            else
            {
                Do.Assert(aTile is IPresetTile);
                ((IPresetTile)aTile).Play();
            }
        }

        #region IUnorderedWatcher implementation

        /// <summary>
        /// The open, initialised and close callbacks need no work; only adds and removes change
        /// tiles.
        /// </summary>
        public void UnorderedOpen()
        {
        }

        public void UnorderedInitialised()
        {
        }

        /// <summary>
        /// Creates one My Music tile per endpoint. It is selected only when the persisted tile is
        /// literally "My Music" and the endpoint name equals the persisted media server's name. It
        /// is added enabled to the Standard section and appended to iBrowsableTiles so Select
        /// accepts it.
        /// </summary>
        public void UnorderedAdd(Watchable<IMusicEndpoint> aItem)
        {
            iLog.Write($"Selected Endpoints Add: {aItem.Value.Endpoint.Name} ({aItem.Value.Endpoint.Id})");

            var tile = new MyMusicTile(iThread, aItem.Value.Endpoint.Id, iTextProvider.Text(kTileMyMusic, "My Music"), aItem.Value.Endpoint.Name, iWatchableHasRoom, iHasMediaEndpoint,
                iPlaylistSourceEnabled, aItem, iTagManager, GetMediaEndpointType(aItem.Value.Endpoint), iLog);

            // Select only the music endpoint specified in iSettings.SelectedMediaServer
            if(iSettings.SelectedMediaServer != null)
            {
                if( iSettings.SelectedTile == "My Music" && aItem.Value.Endpoint.Name == iSettings.SelectedMediaServer.Name )
                {
                    iSelectedTile.Update(new NullableValue<IBrowsableTile>(tile));
                    tile.SetSelected( true );
                }
            }
            
            iOrderedTileCollections.Add(tile, true, (uint)ESectionIndex.Standard, true);
            iBrowsableTiles.Add(tile);
        }

        /// <summary>
        /// Finds the tile whose Id equals the endpoint id and asserts it exists. It is removed from
        /// both collections, and the selection is cleared if it pointed at this tile, before the
        /// tile is disposed.
        /// </summary>
        public void UnorderedRemove(Watchable<IMusicEndpoint> aItem)
        {
            iLog.Write($"Selected Endpoints Remove: {aItem.Value.Endpoint.Name} ({aItem.Value.Endpoint.Id})");

            var tile = iOrderedTileCollections.Find(t => t.Id == aItem.Value.Endpoint.Id);
            Do.Assert(tile != null);

            iOrderedTileCollections.Remove(tile);
            iBrowsableTiles.Remove((BrowsableTile)tile);
            if (tile == iSelectedTile.Value.Value)
            {
                iSelectedTile.Update(new NullableValue<IBrowsableTile>(null));
            }
            ((MyMusicTile)tile).Dispose();
        }

        public void UnorderedClose()
        {
        }
        #endregion

        /// <summary>
        /// Checks in priority order, so an endpoint with both "iTunes" and "Device" attributes maps
        /// to Itunes. Endpoints with neither attribute map to KazooServer when SupportsList returns
        /// true, and to UPnP otherwise.
        /// </summary>
        MediaEndpointType GetMediaEndpointType(IProxyMediaEndpoint aEndpoint)
        {
            if (aEndpoint.Attributes.Contains("iTunes"))
            {
                return MediaEndpointType.Itunes;
            }
            else if (aEndpoint.Attributes.Contains("Device"))
            {
                return MediaEndpointType.Device;
            }
            else if (aEndpoint.SupportsList() == true)
            {
                return MediaEndpointType.KazooServer;
            }
            return MediaEndpointType.UPnP;      // standard endpoint
        }
    }
}
