using System;
using System.Reactive.Disposables;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using meldaTo;
using CyreTro.Os.App;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{

    /// <summary>
    /// Transport state for the current room, rebuilt whenever the room changes; every flag is reset
    /// to false when the room or its controller goes inactive.
    /// </summary>
    public abstract class TransportControlsViewModelBase : SuspendableMvxViewModel, IDisposable, IModalViewModel
    {
        private ILog iLog;
        private IStandardRoomController iController;
        private IDisposable iWatcher;
        private IDisposable iWatcherActive;
        private CompositeDisposable roomWatchers;
        private bool iCanPause;
        private bool iCanStop;
        private bool iHasSourceControl;
        private string iTransportState;
        private bool canNext;
        private bool canPrev;
        private bool disposed;

        public TransportControlsViewModelBase(IModel aModel)
        {
            iLog = aModel.Log;
            roomWatchers = new CompositeDisposable(10);
            // The room watcher drives everything (the current room at once, so roomWatchers is
            // made first); it is disposed last in Dispose so no callback can recreate a
            // controller after teardown.
            iWatcher = aModel.Room.CreateWatcher(UpdateRoom);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Guards against a second Dispose disposing the controller and room watcher twice.
                if (!disposed)
                {
                    disposed = true;
                    DisposeExistingControllers();
                    iWatcher.Dispose();

                }
            }
        }

        public bool HasSourceControl
        {
            get
            {
                 return iHasSourceControl;
            }
        }
        public bool CanSkip
        {
            get
            {
                // True if either direction is available; both already require source control.
                return CanNext || CanPrev;
            }
        }
        public bool CanNext
        {
            get
            {
                return canNext && iHasSourceControl;
            }
        }
        public bool CanPrev
        {
            get
            {
                return canPrev && iHasSourceControl;
            }
        }
        public bool CanPause
        {
            get
            {
                return iCanPause && iHasSourceControl;
            }
        }
        public bool CanStop
        {
            get
            {
                return iCanStop && iHasSourceControl;
            }
        }
        public string TransportState
        {
            get
            {
                return iTransportState;
            }
        }

        public bool ShowPlay
        {
            get
            {
                // An empty or null state also shows Play, so the button is visible before any room
                // or state is known.
                return iTransportState == "Stopped" || iTransportState == "Paused" || string.IsNullOrEmpty(iTransportState);
            }
        }
        public bool ShowPause
        {
            get
            {
                // Pause is only offered while playing and when the source supports it; otherwise
                // ShowStop takes over.
                return iHasSourceControl && iCanPause && iTransportState == "Playing";
            }
        }
        public bool ShowStop
        {
            get
            {
                // Stop replaces Pause for a playing source that cannot pause, and is always shown
                // while buffering or waiting, given source control.
                return iHasSourceControl && ((iCanPause == false && iTransportState == "Playing") ||
                                             iTransportState == "Buffering" ||
                                             iTransportState == "Waiting");
            }
        }

        public ICommand CommandPrevious
        {
            get
            {
                // A new command is built on each read; the checks run at execution time against
                // the current fields, not the state at binding.
                return new MvxCommand(() =>
                {
                    if (iHasSourceControl && canPrev)
                    {
                        iController.Previous();
                    }
                });
            }
        }
        public ICommand CommandPlayback
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (iHasSourceControl)
                    {
                        switch (iTransportState)
                        {
                            // Prefer Pause; fall back to Stop only for sources that cannot pause.
                            case "Playing":
                                {
                                    if (iCanPause)
                                    {
                                        iController.Pause();
                                    }
                                    else if (iCanStop)
                                    {
                                        iController.Stop();
                                    }
                                }
                                break;
                            case "Buffering":
                            case "Waiting":
                                {
                                    if (iCanStop)
                                    {
                                        iController.Stop();
                                    }
                                }
                                break;
                            case "Stopped":
                            case "Paused":
                                {
                                    // Play is sent without checking a capability flag; only source
                                    // control is required.
                                    iController.Play();
                                }
                                break;
                            default:
                                {
                                    // Covers the empty string set on reset, so tapping before a
                                    // state arrives only logs.
                                    iLog.Write(string.Format("Unknown transport state: {0}\n", iTransportState));
                                }
                                break;
                        }
                    }
                });
            }
        }
        public ICommand CommandNext
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (iHasSourceControl && canNext)
                    {
                        iController.Next();
                    }
                });
            }
        }

        private void UpdateRoom(IModelRoom aModelRoom)
        {
            // Tear down the previous controller first so its watchers cannot write into the new
            // room's state.
            DisposeExistingControllers();

            if (aModelRoom.Room != null)
            {
                iController = aModelRoom.Room.CreateController();
                iWatcherActive = iController.Active.CreateWatcher((active) =>
                {
                    // Watchers are added only while active; going inactive clears them and resets
                    // the flags to false.
                    if (active)
                    {
                        roomWatchers.Add(iController.HasSourceControl.CreateWatcher((hasSourceControl) =>
                        {
                            // Every derived property depends on source control, so all are raised.
                            iHasSourceControl = hasSourceControl;
                            RaiseAllPropertiesChanged();
                        }));
                        roomWatchers.Add(iController.CanNext.CreateWatcher((canNext) =>
                        {
                            this.canNext = canNext;
                            RaisePropertyChanged("CanSkip");
                            RaisePropertyChanged("CanNext");
                        }));
                        roomWatchers.Add(iController.CanPrev.CreateWatcher((canPrev) =>
                        {
                            this.canPrev = canPrev;
                            RaisePropertyChanged("CanSkip");
                            RaisePropertyChanged("CanPrev");
                        }));
                        roomWatchers.Add(iController.CanPause.CreateWatcher((canPause) =>
                        {
                            iCanPause = canPause;
                            RaisePropertyChanged("CanPause");
                            RaisePropertyChanged("ShowPause");
                            // ShowStop depends on CanPause when playing, so it must be refreshed
                            // too.
                            RaisePropertyChanged("ShowStop");
                        }));
                        roomWatchers.Add(iController.CanStop.CreateWatcher((canStop) =>
                        {
                            iCanStop = canStop;
                            RaisePropertyChanged("CanStop");
                        }));
                        roomWatchers.Add(iController.TransportState.CreateWatcher((transportState) =>
                        {
                            iTransportState = transportState;
                            RaisePropertyChanged("TransportState");
                            RaisePropertyChanged("ShowPlay");
                            RaisePropertyChanged("ShowPause");
                            RaisePropertyChanged("ShowStop");
                        }));
                    }
                    else
                    {
                        DisposeExistingWatchers();
                    }
                });
            }
        }

        private void DisposeExistingControllers()
        {
            // Watchers go before the controller they observe, so no callback reaches a disposed
            // controller.
            DisposeExistingWatchers();

            if (iWatcherActive != null)
            {
                iWatcherActive.Dispose();
                iWatcherActive = null;
            }

            if (iController != null)
            {
                iController.Dispose();
                iController = null;
            }
        }

        private void DisposeExistingWatchers()
        {
            // Clear disposes the contained watchers and keeps the collection usable for the next
            // activation.
            roomWatchers.Clear();

            canNext= false;
            canPrev = false;
            iCanStop = false;
            iCanPause = false;
            // Empty, not null, so ShowPlay stays true and the playback command logs instead of
            // acting.
            iTransportState = string.Empty;
            iHasSourceControl = false;

            RaiseAllPropertiesChanged();
        }
    }
}
