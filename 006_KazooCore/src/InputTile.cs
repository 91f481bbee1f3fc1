/*
 * Adapts room state into watchables that views bind to, plus a tile for a single input preset.
 * InputTile gets its id and title once from a preset and forwards pin state from a
 * PinnableMediaPresetItem. The four watcher classes share one pattern. Each subscribes to the room
 * watchable and, on every room change, disposes its whole chain of child watchers before building
 * a new one for that room. It then republishes values into watchables it owns. Disposal runs in
 * the reverse order: child watchers first, then the room subscription, and the owned watchables
 * last.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using MvvmCross.Core.ViewModels;
using MvvmCross.Plugins.Messenger;
using MvvmCross.Platform;

using CyreTro.Os.App;
using Kazoo.Core.Pins;
using meldaTo;

namespace Kazoo.Core
{
    /// <summary>
    /// Tile for one input preset; its id and title are fixed at construction and do not follow
    /// later changes to the preset's metadata.
    /// </summary>
    public class InputTile : Tile, IPresetTile
    {
        /// <summary>
        /// The same computed title fills two base constructor arguments, and the tile type is
        /// always EInput.
        /// </summary>
        public InputTile(IWatchableThread aThread, IMediaPreset aPreset, ITagManager aTagManager, ILog aLog, IPinsManager pinsManager)
            : base(aThread, GetId(aPreset), GetTitle(aTagManager, aPreset), GetTitle(aTagManager, aPreset), string.Empty, ETileType.EInput, aLog)
        {
            iPreset = aPreset;

            // The callback runs when pin selection is requested for the preset. It navigates to
            // the pin selection view model with that preset, then publishes a MessageTileSet whose
            // second argument is null.
            pinnable = new PinnableMediaPresetItem(aPreset, pinsManager,
                (preset) =>
                {
                    Mvx.Resolve<IModel>().NavigationController.ShowViewModel<Common.ViewModels.Actions.PinsSelectionViewModel, Common.ViewModels.Actions.PinsSelectionViewModelParams>(new Common.ViewModels.Actions.PinsSelectionViewModelParams(preset));
                    Mvx.Resolve<IMvxMessenger>().Publish(new MessageTileSet(this, null));
                });
            // Each pinnable property change is raised again under the same name, so bindings to
            // ShowCommandPin and CommandPin refresh; both read straight through to pinnable. The
            // handler is detached in Dispose.
            pinnable.PropertyChanged += Pinnable_PropertyChanged;
        }

        private void Pinnable_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        /// <summary>
        /// The cast requires the preset to also implement IMediaMetadata; a missing title tag
        /// yields "unknown".
        /// </summary>
        static private string GetTitle(ITagManager aTagManager, IMediaPreset aPreset)
        {
            return ((IMediaMetadata)aPreset)[aTagManager.Audio.Title]?.Value ?? "unknown";
        }

        /// <summary>
        /// For example, a preset with Index 3 gets the id "Preset.3".
        /// </summary>
        static private string GetId(IMediaPreset aPreset)
        {
            return String.Format("Preset.{0}", aPreset.Index);
        }

        public void Play()
        {
            iPreset.Play();
        }

        public bool Playing { get { return iPreset.Playing; } }

        /// <summary>
        /// The disposed flag keeps a second Dispose(true) from unsubscribing and disposing pinnable
        /// again, while base.Dispose is still called every time.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    pinnable.PropertyChanged -= Pinnable_PropertyChanged;
                    pinnable.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        public bool ShowCommandPin { get => pinnable.ShowCommandPin; }

        public IMvxCommand CommandPin { get => pinnable.CommandPin; }


        private readonly IMediaPreset iPreset;
        private readonly PinnableMediaPresetItem pinnable;
        private bool disposed;
    }

    /// <summary>
    /// Follows the current room's Spotify source through a chain: room, then Enabled, then Source,
    /// then that source's preset. It also tracks the room name. Each level replaces everything
    /// below it when it changes.
    /// </summary>
    internal sealed class SpotifyWatcher : IDisposable
    {
        public SpotifyWatcher(IWatchableThread aThread, IWatchable<IModelRoom> aRoom, ILog aLog)
        {
            // Starts with an empty NullableMediaPreset, so consumers see no preset until a source
            // reports one.
            iWatchablePreset = new Watchable<INullableMediaPreset>(aThread, "watchablehasinputs", new NullableMediaPreset());
            iWatchableName = new Watchable<string>(aThread, "watchablename", string.Empty);

            iWatcherRoom = aRoom.CreateWatcher((IModelRoom r) =>
               {
                   // Watchers from the previous room must go first; otherwise they would keep
                   // updating iWatchablePreset and iWatchableName alongside the new room's
                   // watchers.
                   DisposeStandardRoomWatcher();

                   if (r.Room != null)
                   {
                       iStandardRoomWatcher = new StandardRoomWatcherSpotify(r.Room, aLog);
                       enabledWatcher = iStandardRoomWatcher.Enabled.CreateWatcher((bool enabled) =>
                       {
                           // Every Enabled change drops the source and preset watchers built for
                           // the previous state before deciding what to build.
                           sourceWatcher?.Dispose();
                           sourceWatcher = null;
                           presetWatcherWatcher?.Dispose();
                           presetWatcherWatcher = null;
                           presetWatcher?.Dispose();
                           presetWatcher = null;

                           if (enabled)
                           {
                               sourceWatcher = iStandardRoomWatcher.Source.CreateWatcher((ITopologySource source) =>
                                   {
                                       // A new source replaces the preset watcher, so only the
                                       // current source's preset reaches iWatchablePreset.
                                       presetWatcherWatcher?.Dispose();
                                       presetWatcherWatcher = null;
                                       presetWatcher?.Dispose();
                                       presetWatcher = null;

                                       presetWatcher = new Kazoo.Core.Adapters.SourceMediaPresetWatcher(aThread, source);
                                       presetWatcherWatcher = presetWatcher.Preset.CreateWatcher((IMediaPreset p) =>
                                       {
                                           // Each reported preset is wrapped, so subscribers
                                           // always receive an INullableMediaPreset instance
                                           // rather than a bare preset.
                                           iWatchablePreset.Update(new NullableMediaPreset(p));
                                       });
                                   });
                           }
                           else
                           {
                               presetWatcherWatcher?.Dispose();
                               presetWatcher?.Dispose();

                               // When disabled, an empty preset is published so consumers stop
                               // showing the old one.
                               iWatchablePreset.Update(new NullableMediaPreset());
                           }
                       });
                       // The name is watched regardless of the Enabled state.
                       iNameWatcher = iStandardRoomWatcher.Name.CreateWatcher((string name) =>
                       {
                           iWatchableName.Update(name);
                       });
                   }
                   else
                   {
                       // With no room only the preset resets to empty, and iWatchableName keeps
                       // its last value.
                       iWatchablePreset.Update(new NullableMediaPreset());
                   }
               });

        }

        public IWatchable<INullableMediaPreset> SourcePreset
        {
            get
            {
                return iWatchablePreset;
            }
        }
        public IWatchable<string> Name
        {
            get
            {
                return iWatchableName;
            }
        }

        /// <summary>
        /// Releases from the innermost watcher outward, ending with the room watcher that owns the
        /// Enabled, Source and Name watchables. Each field is nulled, so a repeated call does
        /// nothing further.
        /// </summary>
        private void DisposeStandardRoomWatcher()
        {
            enabledWatcher?.Dispose();
            enabledWatcher = null;

            sourceWatcher?.Dispose();
            sourceWatcher = null;
            presetWatcherWatcher?.Dispose();
            presetWatcherWatcher = null;
            presetWatcher?.Dispose();
            presetWatcher = null;

            iNameWatcher?.Dispose();
            iNameWatcher = null;
            iStandardRoomWatcher?.Dispose();
            iStandardRoomWatcher = null;
        }

        /// <summary>
        /// Children go first, then the room subscription, so no callback remains that could update
        /// the owned watchables once they are disposed.
        /// </summary>
        public void Dispose()
        {
            DisposeStandardRoomWatcher();

            iWatcherRoom.Dispose();

            iWatchablePreset.Dispose();
            iWatchableName.Dispose();
        }

        private readonly Watchable<INullableMediaPreset> iWatchablePreset;
        private readonly Watchable<string> iWatchableName;
        private readonly IDisposable iWatcherRoom;
        private IDisposable sourceWatcher;
        private Kazoo.Core.Adapters.SourceMediaPresetWatcher presetWatcher;
        private IDisposable presetWatcherWatcher;
        private IDisposable iNameWatcher;
        private IDisposable enabledWatcher;
        private StandardRoomWatcherSpotify iStandardRoomWatcher;
    }

    /// <summary>
    /// Publishes the current room's external input presets as an ordered list, together with a
    /// has-inputs flag. The getSources delegate chooses which source collection of the room watcher
    /// supplies those presets.
    /// </summary>
    internal sealed class RoomInputs : IDisposable
    {
        public RoomInputs(IWatchableThread aThread, IWatchable<IModelRoom> aRoom, ILog aLog, Func<StandardRoomWatcherExternal, IWatchable<IEnumerable<ITopologySource>>> getSources)
        {
            // Both outputs start as false and empty until a room with enabled inputs reports
            // presets.
            iWatchableHasInputs = new Watchable<Boolean>(aThread, "watchablehasinputs", false);
            iWatchableInputs = new WatchableOrdered<IMediaPreset>(aThread);

            iWatcherRoom = aRoom.CreateWatcher(
                (IModelRoom r) =>
                {
                    DisposeStandardRoomWatcher();

                    if (r.Room != null)
                    {
                        iStandardRoomWatcher = new StandardRoomWatcherExternalWithDiscNetAuxAndUpnpAv(r.Room, aLog);
                        iEnabledWatcher = iStandardRoomWatcher.Enabled.CreateWatcher(
                            (bool enabled) =>
                            {
                                // Any previous presets subscription is released before subscribing
                                // again or clearing, so only one subscription is ever live.
                                DisposePresetsObservable();

                                if(enabled)
                                {
                                    // getSources is called on every enable, against the room
                                    // watcher current at that moment.
                                    var sourceCollection = getSources(iStandardRoomWatcher);

                                    presetsObservable = new Kazoo.Core.Adapters.ObservableSourceMediaPresets(aThread, sourceCollection);
                                    // Each emission rebuilds the whole list: HasInputs is set, the
                                    // list is cleared, then presets are added sorted by Index with
                                    // positions counted from 0. For example, presets with indices
                                    // 5, 2 and 9 are added as 2 at position 0, 5 at 1 and 9 at 2.
                                    presetsObserver = presetsObservable.Presets.Subscribe((IEnumerable<IMediaPreset> presets) =>
                                    {
                                        iWatchableHasInputs.Update(presets.Any());
                                        iWatchableInputs.Clear();
                                        uint index = 0;
                                        foreach (IMediaPreset p in presets.OrderBy((IMediaPreset p) => p.Index))
                                        {
                                            iWatchableInputs.Add(p, index++);
                                        }
                                    });
                                }
                                else
                                {
                                    // When disabled, both outputs are emptied without disposing
                                    // the room watcher.
                                    iWatchableHasInputs.Update(false);
                                    iWatchableInputs.Clear();
                                }
                            });
                    }
                    else
                    {
                        iWatchableHasInputs.Update(false);
                        iWatchableInputs.Clear();
                    }
                });
        }

        /// <summary>
        /// The subscription is disposed before the observable it listens to, and both fields are
        /// nulled so the method can run again.
        /// </summary>
        private void DisposePresetsObservable()
        {
            presetsObserver?.Dispose();
            presetsObserver = null;
            presetsObservable?.Dispose();
            presetsObservable = null;
        }

        public IWatchable<Boolean> HasInputs
        {
            get
            {
                return iWatchableHasInputs;
            }
        }
        public IWatchableOrdered<IMediaPreset> Inputs
        {
            get
            {
                return iWatchableInputs;
            }
        }

        /// <summary>
        /// Releases in dependency order: the preset subscription, then the Enabled watcher, then
        /// the room watcher that provides Enabled.
        /// </summary>
        private void DisposeStandardRoomWatcher()
        {
            DisposePresetsObservable();

            if(iEnabledWatcher != null)
            {
                iEnabledWatcher.Dispose();
                iEnabledWatcher = null;
            }
            if(iStandardRoomWatcher != null)
            {
                iStandardRoomWatcher.Dispose();
                iStandardRoomWatcher = null;
            }
        }

        /// <summary>
        /// Owned watchables are disposed last, after no callback can reach them.
        /// </summary>
        public void Dispose()
        {
            DisposeStandardRoomWatcher();

            iWatcherRoom.Dispose();

            iWatchableHasInputs.Dispose();
            iWatchableInputs.Dispose();
        }

        private readonly Watchable<Boolean> iWatchableHasInputs;
        private readonly WatchableOrdered<IMediaPreset> iWatchableInputs;
        private readonly IDisposable iWatcherRoom;
        private StandardRoomWatcherExternal iStandardRoomWatcher;
        private IDisposable iEnabledWatcher;
        private Kazoo.Core.Adapters.ObservableSourceMediaPresets presetsObservable;
        private IDisposable presetsObserver;
    }

    /// <summary>
    /// Mirrors the Enabled state of whichever StandardRoomWatcher aCreateWatcher builds for the
    /// current room, and reports false when there is no room.
    /// </summary>
    internal sealed class SourceEnabledWatcher : IDisposable
    {
        public SourceEnabledWatcher(IWatchableThread aThread, IWatchable<IModelRoom> aRoom, Func<IStandardRoom, StandardRoomWatcher> aCreateWatcher)
        {
            iWatchableEnabled = new Watchable<bool>(aThread, "watchablesourceenabled", false);
            iWatcherRoom = aRoom.CreateWatcher(
                (IModelRoom r) =>
                {
                    DisposeChildWatchers();

                    if (r.Room != null)
                    {
                        // A new watcher is built on each room change and owned here until
                        // DisposeChildWatchers releases it.
                        iStandardRoomWatcher = aCreateWatcher(r.Room);
                        iWatcherEnabled = iStandardRoomWatcher.Enabled.CreateWatcher((bool enabled) =>
                        {
                            iWatchableEnabled.Update(enabled);
                        });
                    }
                    else
                    {
                        iWatchableEnabled.Update(false);
                    }
                });
        }

        public IWatchable<Boolean> Enabled
        {
            get
            {
                return iWatchableEnabled;
            }
        }

        /// <summary>
        /// The Enabled subscription is released before the room watcher that provides it.
        /// </summary>
        private void DisposeChildWatchers()
        {
            if (iWatcherEnabled != null)
            {
                iWatcherEnabled.Dispose();
                iWatcherEnabled = null;
            }
            if (iStandardRoomWatcher != null)
            {
                iStandardRoomWatcher.Dispose();
                iStandardRoomWatcher = null;
            }
        }

        public void Dispose()
        {
            DisposeChildWatchers();
            
            iWatcherRoom.Dispose();

            iWatchableEnabled.Dispose();
        }
        
        private readonly Watchable<Boolean> iWatchableEnabled;
        private readonly IDisposable iWatcherRoom;
        private StandardRoomWatcher iStandardRoomWatcher;
        private IDisposable iWatcherEnabled;
    }

    /// <summary>
    /// Works like SourceEnabledWatcher but also mirrors the source name. On a null room only
    /// Enabled resets, and Name keeps its last value.
    /// </summary>
    internal sealed class SourceEnabledWatcherRadio : IDisposable
    {
        public SourceEnabledWatcherRadio(IWatchableThread aThread, IWatchable<IModelRoom> aRoom, Func<IStandardRoom, StandardRoomWatcherRadio> aCreateWatcher)
        {
            iWatchableName = new Watchable<string>(aThread, "watchablesourcename", string.Empty);
            iWatchableEnabled = new Watchable<bool>(aThread, "watchablesourceenabled", false);
            iWatcherRoom = aRoom.CreateWatcher(
                (IModelRoom r) =>
                {
                    DisposeChildWatchers();

                    if (r.Room != null)
                    {
                        iStandardRoomWatcher = aCreateWatcher(r.Room);
                        iWatcherEnabled = iStandardRoomWatcher.Enabled.CreateWatcher((bool enabled) =>
                        {
                            iWatchableEnabled.Update(enabled);
                        });
                        // Name starts as empty text and then follows the room watcher's Name.
                        iWatcherName = iStandardRoomWatcher.Name.CreateWatcher((string name) =>
                        {
                            iWatchableName.Update(name);
                        });
                    }
                    else
                    {
                        iWatchableEnabled.Update(false);
                    }
                });
        }

        public IWatchable<bool> Enabled
        {
            get
            {
                return iWatchableEnabled;
            }
        }
        public IWatchable<string> Name
        {
            get
            {
                return iWatchableName;
            }
        }

        /// <summary>
        /// Both subscriptions are released before the room watcher whose watchables they observe.
        /// </summary>
        private void DisposeChildWatchers()
        {
            if (iWatcherName != null)
            {
                iWatcherName.Dispose();
                iWatcherName = null;
            }
            if (iWatcherEnabled != null)
            {
                iWatcherEnabled.Dispose();
                iWatcherEnabled = null;
            }
            if (iStandardRoomWatcher != null)
            {
                iStandardRoomWatcher.Dispose();
                iStandardRoomWatcher = null;
            }
        }

        /// <summary>
        /// Owned watchables are disposed after the room subscription, so no callback can update
        /// them afterwards.
        /// </summary>
        public void Dispose()
        {
            DisposeChildWatchers();

            iWatcherRoom.Dispose();

            iWatchableName.Dispose();
            iWatchableEnabled.Dispose();
        }

        private readonly Watchable<string> iWatchableName;
        private readonly Watchable<bool> iWatchableEnabled;
        private readonly IDisposable iWatcherRoom;
        private StandardRoomWatcherRadio iStandardRoomWatcher;
        private IDisposable iWatcherName;
        private IDisposable iWatcherEnabled;
    }

}
