/*
 * Base for the now-playing screens. It follows the selected room and exposes that room's track
 * info, play position, play modes, next-track metadata and zone listener state as bindable
 * properties, with commands to change them. Each room value sent by the model's room watcher goes
 * to UpdateRoom. It tears down everything built for the previous room, then creates a room
 * controller, an info controller, a time controller and a zone sender watcher for the new one.
 * Nested watchers exist only while their parent reports active or present. Each teardown helper
 * resets its property and raises a change, so bindings drop old values.
 */
using System;
using System.Linq;
using System.Windows.Input;
using CyreTro.Os.App;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Kazoo.Core.Models;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public abstract class NowPlayingViewModel : NavigableViewModel<NavigationParameters>, IDisposable, IModalViewModel
    {
        /// <summary>
        /// The model-level room watcher; it lives as long as this object and is disposed last.
        /// </summary>
        private readonly IDisposable iWatcher;

        /// <summary>
        /// Null while no room is set up; the commands assert it is present.
        /// </summary>
        private IStandardRoomController iRoomController;

        /// <summary>
        /// Watches whether the room controller is active; it creates and removes the play-mode,
        /// seek and next-track watchers.
        /// </summary>
        private IDisposable iWatcherSeekActive;

        private IDisposable iCanSeekWatcher;

        private IDisposable iHasPlayModeWatcher;

        private IDisposable iShuffleWatcher;

        private IDisposable iRepeatWatcher;
        private Boolean iCanSeek;

        private Boolean iHasPlayMode;

        private Boolean iShuffle;

        private Boolean iRepeat;
        private IDisposable iHasInfoNextWatcher;

        private Boolean iHasMetadataNext;

        private IDisposable iInfoNextWatcher;
        private IInfoMetadata iMetadataNext;

        private IStandardRoomInfo iInfo;
        /// <summary>
        /// Wrapper over iInfo that forwards its changes to the callbacks given in UpdateRoom; the
        /// Channel, Metadata, Metatext, Details and RoomInfo getters read through it.
        /// </summary>
        private IRoomInfo iInfoWatcher;

        private IStandardRoomTime iTime;
        private IDisposable iWatcherTimeActive;

        private IDisposable iWatcherTimeSeconds;

        private UInt32 iSeconds;

        private IDisposable iWatcherTimeDuration;

        private UInt32 iDuration;

        private IDisposable iWatcherZoneSender;

        private IDisposable iWatcherHasListeners;

        private bool iHasListeners;

        protected readonly IModel iModel;

        protected NowPlayingViewModel(IModel aModel) : base(aModel)
        {
            this.iModel = aModel;

            // Each room value the model reports is passed to UpdateRoom.
            this.iWatcher = aModel.Room.CreateWatcher(
                this.UpdateRoom
            );
        }

        private bool disposed = false;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    this.disposed = true;
                    // Releases every room-specific controller and watcher before the room watcher
                    // that creates them.
                    this.DisposeExistingControllers();
                    this.iWatcher.Dispose();
                }
            }
        }

        public IInfoChannel Channel
        {
            get
            {
                // Null whenever no room is set up, including after a room value with no Room.
                if (this.iInfoWatcher != null)
                {
                    return this.iInfoWatcher.Channel;
                }

                return null;
            }
        }

        public IInfoMetadata Metadata
        {
            get
            {
                if (this.iInfoWatcher != null)
                {
                    return this.iInfoWatcher.Metadata;
                }

                return null;
            }
        }

        public IInfoMetatext Metatext
        {
            get
            {
                if (this.iInfoWatcher != null)
                {
                    return this.iInfoWatcher.Metatext;
                }

                return null;
            }
        }

        public IInfoDetails Details
        {
            get
            {
                if (this.iInfoWatcher != null)
                {
                    return this.iInfoWatcher.Details;
                }

                return null;
            }
        }

        public IRoomInfo RoomInfo
        {
            get
            {
                if (this.iInfoWatcher != null)
                {
                    return this.iInfoWatcher;
                }

                return null;
            }
        }

        public UInt32 Seconds
        {
            get
            {
                return this.iSeconds;
            }
        }

        public UInt32 Duration
        {
            get
            {
                return this.iDuration;
            }
        }

        public Boolean HasDuration
        {
            get
            {
                // 0 is also the value the time teardown resets to, so a reset or inactive time
                // controller reads as having no duration.
                return this.iDuration != 0U;
            }
        }

        public Boolean HasListeners
        {
            get
            {
                return this.iHasListeners;
            }
        }

        public Boolean CanSeek
        {
            get
            {
                return iCanSeek;
            }
        }

        public Boolean Repeat
        {
            get
            {
                return iRepeat;
            }
        }

        public Boolean Shuffle
        {
            get
            {
                return iShuffle;
            }
        }

        public Boolean HasPlayMode
        {
            get
            {
                return iHasPlayMode;
            }
        }

        public Boolean HasMetadataNext
        {
            get
            {
                return iHasMetadataNext;
            }
        }

        public IInfoMetadata MetadataNext
        {
            get
            {
                return this.iMetadataNext;
            }
        }

        public ICommand CommandSetRepeat
        {
            get
            {
                return new MvxCommand<Boolean>((value) =>
                {
                    // These commands work only while a room is set up; the assertion states that
                    // precondition before the controller is used.
                    Do.Assert(this.iRoomController != null);
                    iRoomController.SetRepeat(value);
                });
            }
        }
        public ICommand CommandSetShuffle
        {
            get
            {
                return new MvxCommand<bool>((value) =>
                    {
                        Do.Assert(this.iRoomController != null);
                        iRoomController.SetShuffle(value);
                    });
            }
        }

        public ICommand CommandSeekSeconds
        {
            get
            {
                return new MvxCommand<UInt32>((seconds) =>
                    {
                        Do.Assert(this.iRoomController != null);
                        iRoomController.Seek(seconds);
                    });
            }
        }

        public ICommand CommandNext
        {
            get
            {
                return new MvxCommand(() =>
                {
                    Do.Assert(this.iRoomController != null);
                    iRoomController.Next();
                });
            }
        }

        /// <summary>
        /// Called from the metadata callback just before Metadata is raised, so subclass values
        /// derived from metadata update in the same pass.
        /// </summary>
        protected virtual void OnMetadataChanged()
        {
        }

        private void UpdateRoom(IModelRoom aModelRoom)
        {
            // Each room change starts by dropping the old room's controllers and watchers, which
            // also resets every exposed value.
            this.DisposeExistingControllers();

            // A room value with no Room leaves everything reset: info properties read null, flags
            // false and times 0.
            if (aModelRoom.Room != null)
            {
                this.iRoomController = aModelRoom.Room.CreateController();

                // While the controller reports active, the shuffle, repeat, play-mode, seek and
                // next-track watchers exist. When it reports false they are disposed and their
                // values reset, and the active watcher itself keeps running so a later true
                // rebuilds them.
                this.iWatcherSeekActive = this.iRoomController.Active.CreateWatcher(
                    (Boolean active) =>
                    {
                        if (active)
                        {
                            this.iShuffleWatcher = this.iRoomController.Shuffle.CreateWatcher(
                                (Boolean val) =>
                                {
                                    this.iShuffle = val;
                                    this.RaisePropertyChanged(() => this.Shuffle);
                                }
                            );
                            this.iRepeatWatcher = this.iRoomController.Repeat.CreateWatcher(
                                (Boolean val) =>
                                {
                                    this.iRepeat = val;
                                    this.RaisePropertyChanged(() => this.Repeat);
                                }
                            );
                            this.iHasPlayModeWatcher = this.iRoomController.HasPlayMode.CreateWatcher(
                                (Boolean hasPlayMode) =>
                                {
                                    this.iHasPlayMode = hasPlayMode;
                                    this.RaisePropertyChanged(() => this.HasPlayMode);
                                }
                            );
                            this.iCanSeekWatcher = this.iRoomController.CanSeek.CreateWatcher(
                                (Boolean canSeek) =>
                                {
                                    this.iCanSeek = canSeek;
                                    this.RaisePropertyChanged(() => this.CanSeek);
                                }
                            );

                            this.iHasInfoNextWatcher = this.iRoomController.HasInfoNext.CreateWatcher(
                                (Boolean hasInfoNext) =>
                                {
                                    // Each HasInfoNext change first drops any earlier InfoNext
                                    // watcher and sets MetadataNext to null, so at most one such
                                    // watcher exists.
                                    this.DisposeExistingInfoNextWatcher();

                                    if (hasInfoNext)
                                    {
                                        this.iInfoNextWatcher = this.iRoomController.InfoNext.CreateWatcher(
                                            (IInfoMetadata infoNext) =>
                                            {
                                                this.iMetadataNext = infoNext;
                                                this.RaisePropertyChanged(() => this.MetadataNext);
                                            }
                                        );
                                    }

                                    // The flag is raised after the InfoNext watcher exists.
                                    this.iHasMetadataNext = hasInfoNext;
                                    this.RaisePropertyChanged(() => this.HasMetadataNext);
                                }
                            );
                        }
                        else
                        {
                            this.DisposeExistingRepeatWatcher();
                            this.DisposeExistingShuffleWatcher();
                            this.DisposeExistingHasPlayModeWatcher();
                            this.DisposeExistingSeekWatcher();
                            this.DisposeExistingInfoNextWatchers();
                        }
                    }
                );

                this.iInfo = aModelRoom.Room.CreateInfoController();
                // The four callbacks handle channel, metadata, metatext and details changes, going
                // by what each raises. Each also raises RoomInfo, because that property exposes
                // this same wrapper.
                iInfoWatcher = new RoomInfo(
                    this.iInfo,
                    () =>
                    {
                        this.RaisePropertyChanged(() => this.Channel);
                        this.RaisePropertyChanged(() => this.RoomInfo);
                    },
                    () =>
                    {
                        // The hook runs before Metadata is announced.
                        this.OnMetadataChanged();
                        this.RaisePropertyChanged(() => this.Metadata);
                        this.RaisePropertyChanged(() => this.RoomInfo);
                    },
                    () =>
                    {
                        this.RaisePropertyChanged(() => this.Metatext);
                        this.RaisePropertyChanged(() => this.RoomInfo);
                    },
                    () =>
                    {
                        this.RaisePropertyChanged(() => this.Details);
                        this.RaisePropertyChanged(() => this.RoomInfo);
                    }
                );

                this.iTime = aModelRoom.Room.CreateTimeController();
                // Follows the same pattern: position and duration are watched only while the time
                // controller is active, and inactive resets both to 0.
                this.iWatcherTimeActive = this.iTime.Active.CreateWatcher(
                    (Boolean active) =>
                    {
                        if (active)
                        {
                            this.iWatcherTimeSeconds = this.iTime.Seconds.CreateWatcher(
                                (UInt32 seconds) =>
                                {
                                    this.iSeconds = seconds;
                                    this.RaisePropertyChanged(() => this.Seconds);
                                }
                            );

                            this.iWatcherTimeDuration = this.iTime.Duration.CreateWatcher(
                                (UInt32 duration) =>
                                {
                                    this.iDuration = duration;
                                    this.RaisePropertyChanged(() => this.Duration);
                                    this.RaisePropertyChanged(() => this.HasDuration);
                                }
                            );
                        }
                        else
                        {
                            this.DisposeExistingTimeWatchers();
                        }
                    }
                );

                this.iWatcherZoneSender = aModelRoom.Room.ZoneSender.CreateWatcher(
                    (IZoneSender sender) =>
                    {
                        // Every sender change first drops the earlier HasListeners watcher and
                        // resets HasListeners to false, which keeps the assertion below true.
                        this.DisposeExistingZoneSenderWatchers();

                        // With no sender, HasListeners stays false.
                        if (sender.Sender != null)
                        {
                            Do.Assert(this.iWatcherHasListeners == null);
                            this.iWatcherHasListeners = sender.HasListeners.CreateWatcher(
                                (Boolean hasListeners) =>
                                {
                                    this.iHasListeners = hasListeners;
                                    this.RaisePropertyChanged(() => this.HasListeners);
                                }
                            );
                        }
                    }
                );
            }
        }

        /// <summary>
        /// The order runs child before owner: the info wrapper before the info controller, the
        /// active watcher and its children before the room controller, the time children and active
        /// watcher before the time controller, and the listener watcher before the sender watcher.
        /// Each field is set to null, so this can run again on every room change and from Dispose.
        /// </summary>
        private void DisposeExistingControllers()
        {
            if (this.iInfoWatcher != null)
            {
                this.iInfoWatcher.Dispose();
                this.iInfoWatcher = null;
            }
            if (this.iInfo != null)
            {
                this.iInfo.Dispose();
                this.iInfo = null;
            }

            if (this.iWatcherSeekActive != null)
            {
                this.iWatcherSeekActive.Dispose();
                this.iWatcherSeekActive = null;
            }
            this.DisposeExistingRepeatWatcher();
            this.DisposeExistingShuffleWatcher();
            this.DisposeExistingHasPlayModeWatcher();
            this.DisposeExistingSeekWatcher();
            this.DisposeExistingInfoNextWatchers();
            if (this.iRoomController != null)
            {
                this.iRoomController.Dispose();
                this.iRoomController = null;
            }
            this.DisposeExistingTimeWatchers();
            if (this.iWatcherTimeActive != null)
            {
                this.iWatcherTimeActive.Dispose();
                this.iWatcherTimeActive = null;
            }
            if (this.iTime != null)
            {
                this.iTime.Dispose();
                this.iTime = null;
            }
            this.DisposeExistingZoneSenderWatchers();
            if (this.iWatcherZoneSender != null)
            {
                this.iWatcherZoneSender.Dispose();
                this.iWatcherZoneSender = null;
            }
        }

        /// <summary>
        /// Each helper like this one resets its value and raises a change even when no watcher
        /// exists. So it also works on an already empty state, and bindings are still told.
        /// </summary>
        private void DisposeExistingHasPlayModeWatcher()
        {
            this.iHasPlayMode = false;
            this.RaisePropertyChanged(() => this.HasPlayMode);
            if (this.iHasPlayModeWatcher != null)
            {
                this.iHasPlayModeWatcher.Dispose();
                this.iHasPlayModeWatcher = null;
            }
        }

        private void DisposeExistingRepeatWatcher()
        {
            this.iRepeat = false;
            this.RaisePropertyChanged(() => this.Repeat);
            if (this.iRepeatWatcher != null)
            {
                this.iRepeatWatcher.Dispose();
                this.iRepeatWatcher = null;
            }
        }

        private void DisposeExistingShuffleWatcher()
        {
            this.iShuffle = false;
            this.RaisePropertyChanged(() => this.Shuffle);
            if (this.iShuffleWatcher != null)
            {
                this.iShuffleWatcher.Dispose();
                this.iShuffleWatcher = null;
            }
        }

        private void DisposeExistingSeekWatcher()
        {
            this.iCanSeek = false;
            this.RaisePropertyChanged(() => this.CanSeek);
            if (this.iCanSeekWatcher != null)
            {
                this.iCanSeekWatcher.Dispose();
                this.iCanSeekWatcher = null;
            }
        }

        /// <summary>
        /// Clears the HasInfoNext watcher first, then the InfoNext watcher it may have created.
        /// </summary>
        private void DisposeExistingInfoNextWatchers()
        {
            this.iHasMetadataNext = false;
            this.RaisePropertyChanged(() => this.HasMetadataNext);
            if (this.iHasInfoNextWatcher != null)
            {
                this.iHasInfoNextWatcher.Dispose();
                this.iHasInfoNextWatcher = null;
            }

            this.DisposeExistingInfoNextWatcher();
        }

        private void DisposeExistingInfoNextWatcher()
        {
            this.iMetadataNext = null;
            this.RaisePropertyChanged(() => this.MetadataNext);
            if (this.iInfoNextWatcher != null)
            {
                this.iInfoNextWatcher.Dispose();
                this.iInfoNextWatcher = null;
            }
        }

        /// <summary>
        /// Resets both Seconds and Duration to 0, so HasDuration also reads false.
        /// </summary>
        private void DisposeExistingTimeWatchers()
        {
            this.iSeconds = 0U;
            this.RaisePropertyChanged(() => this.Seconds);
            if (this.iWatcherTimeSeconds != null)
            {
                this.iWatcherTimeSeconds.Dispose();
                this.iWatcherTimeSeconds = null;
            }
            this.iDuration = 0U;
            this.RaisePropertyChanged(() => this.Duration);
            this.RaisePropertyChanged(() => this.HasDuration);
            if (this.iWatcherTimeDuration != null)
            {
                this.iWatcherTimeDuration.Dispose();
                this.iWatcherTimeDuration = null;
            }
        }

        /// <summary>
        /// Resets HasListeners to false before dropping its watcher; the zone sender callback
        /// relies on this field being null afterwards.
        /// </summary>
        private void DisposeExistingZoneSenderWatchers()
        {
            this.iHasListeners = false;
            this.RaisePropertyChanged(() => this.HasListeners);
            if (this.iWatcherHasListeners != null)
            {
                this.iWatcherHasListeners.Dispose();
                this.iWatcherHasListeners = null;
            }
        }
    }
}
