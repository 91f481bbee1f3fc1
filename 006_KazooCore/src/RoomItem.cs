/*
 * View model for one room in a room list. The constructor subscribes to the model's selected room,
 * the room's standby state, the listeners grouped to its zone sender and its info controller.
 * Every subscription, nested listener view model and controller goes into one CompositeDisposable,
 * so a single Dispose releases them all. The listener list is rebuilt whole on each change, and
 * Name reflects its count. The standby command toggles the room and its listeners together and
 * records a tracking event through the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    public class RoomItem : MvxViewModel, IDisposable
    {
        /// <summary>
        /// Owns every subscription and child object this item creates; once it is disposed,
        /// anything still added to it is disposed at once.
        /// </summary>
        private readonly CompositeDisposable iDisposable = new CompositeDisposable();
        private readonly IModel iModel;
        private readonly IRoomInfo iInfoWatcher;
        private bool disposed;
        private bool isStandby;
        private bool isSelected;
        private bool hasListeners;
        private int listenerCount;
        private IList<ListenerViewModel> listeners;


        public RoomItem(IModel aModel, IStandardRoom aRoom)
        {
            iModel = aModel;
            Room = aRoom;
            // IsSelected is true only while the model's current room is this room; selecting any
            // other room clears it.
            iDisposable.Add(aModel.Room.CreateWatcher(room => IsSelected = (aRoom == room.Room)));
            // Only eAllInStandby counts as standby; any other standby value gives false.
            iDisposable.Add(aRoom.Standby.CreateWatcher(standby => IsStandby = (standby == EStandby.eAllInStandby)));

            var zoneSenderObservable = aRoom.ZoneSender.ToObservable();
            iDisposable.Add(new ListenersWatcher(aRoom.ZoneSender, (listeners) =>
            {
                // Listener updates can still arrive after disposal; returning here stops new view
                // models from being built and added to an already disposed composite.
                if (this.iDisposable.IsDisposed) return;
                if (Listeners != null)
                {
                    // Removing an item from a CompositeDisposable also disposes it, so each old
                    // listener view model drops its subscriptions and controller before the
                    // replacements are made.
                    foreach (ListenerViewModel viewModel in Listeners)
                    {
                        iDisposable.Remove(viewModel);
                    }
                }
                // ToList fixes the list so each listener gets exactly one view model, and the same
                // instances are both exposed and registered for disposal.
                Listeners = listeners.Select(listener => new ListenerViewModel(listener, aRoom)).ToList();
                foreach (ListenerViewModel viewModel in Listeners)
                {
                    iDisposable.Add(viewModel);
                }
                // ListenerCount is set before Name is raised because Name reads it; for a room
                // called Kitchen with two listeners, Name becomes Kitchen followed by two spaces
                // and +2.
                this.ListenerCount = this.Listeners.Count;
                this.RaisePropertyChanged("Name");
                this.HasListeners = Listeners.Any();
            }));
            // The info controller is owned here and is added to the composite after the RoomInfo
            // that wraps it.
            IStandardRoomInfo roomInfo = aRoom.CreateInfoController();
            // Of the four callbacks, the first also refreshes Channel, the second and third
            // refresh Metadata, and the last refreshes only RoomInfo; every one of them refreshes
            // RoomInfo.
            iInfoWatcher = new RoomInfo(roomInfo,
                () =>
                {
                    RaisePropertyChanged("Channel");
                    RaisePropertyChanged("RoomInfo");
                },
                () =>
                {
                    RaisePropertyChanged("Metadata");
                    RaisePropertyChanged("RoomInfo");
                },
                () =>
                {
                    RaisePropertyChanged("Metadata");
                    RaisePropertyChanged("RoomInfo");
                },
                () =>
                {

                    RaisePropertyChanged("RoomInfo");
                });
            iDisposable.Add(iInfoWatcher);
            iDisposable.Add(roomInfo);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls a no-op; with disposing false, nothing is
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    iDisposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Appends two spaces, a plus sign and the listener count when any listeners are grouped;
        /// otherwise returns the bare room name.
        /// </summary>
        public String Name
        {
            get
            {
                if (ListenerCount > 0) return string.Format("{0}  +{1}", Room.Name, ListenerCount);
                return Room.Name;
            }
        }
        public IStandardRoom Room { get; private set; }
        public bool IsSelected
        {
            get { return this.isSelected; }
            private set { this.SetProperty(ref this.isSelected, value); }
        }
        public bool IsStandby
        {
            get { return this.isStandby; }
            private set { this.SetProperty(ref this.isStandby, value); }
        }

        public bool HasListeners
        {
            get { return this.hasListeners; }
            private set { this.SetProperty(ref this.hasListeners, value); }
        }
        public int ListenerCount
        {
            get { return this.listenerCount; }
            private set { this.SetProperty(ref this.listenerCount, value); }
        }
        public IList<ListenerViewModel> Listeners
        {
            get { return this.listeners; }
            private set { this.SetProperty(ref this.listeners, value); }
        }

        public IRoomInfo RoomInfo { get { return iInfoWatcher; } }
        public IInfoChannel Channel { get { return iInfoWatcher.Channel; } }
        public IInfoMetadata Metadata { get { return iInfoWatcher.Metadata; } }

        /// <summary>
        /// Each read builds a new command; running it navigates to GroupViewModel for this room.
        /// </summary>
        public ICommand CommandGroup
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The room name is passed as GroupViewModel.Init's aRoomName parameter.
                    this.ShowViewModel<GroupViewModel>(new { aRoomName = Room.Name });
                });
            }
        }
        public ICommand CommandStandby
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // The state is read once so the room and every listener get the same target,
                    // and the tracked action names the direction: a room in standby gives
                    // StandbyOff.
                    bool standby = IsStandby;
                    Room.SetStandby(!standby);
                    if (Listeners != null)
                    {
                        foreach (ListenerViewModel listener in Listeners)
                        {
                            listener.SetStandby(!standby);
                        }
                    }
                    iModel.Track("RoomsAction", new Dictionary<string,string> { { "Action", standby ? "StandbyOff" : "StandbyOn" } });
                });
            }
        }

        /// <summary>
        /// Per-listener view model that mirrors the listener's standby state and derives
        /// IsDisconnected from its zone, standby and transport state.
        /// </summary>
        public class ListenerViewModel : MvxViewModel, IDisposable
        {
            private bool isStandby;
            private bool isDisconnected;
            private readonly IStandardRoom listener;
            private readonly IStandardRoom parent;
            private readonly CompositeDisposable disposable;
            private readonly IStandardRoomController roomController;
            public ListenerViewModel(IStandardRoom listener, IStandardRoom parent)
            {
                this.listener = listener;
                this.parent = parent;
                this.disposable = new CompositeDisposable();
                // These locals keep the latest values from the other subscriptions, so each
                // callback re-evaluates with all three inputs; until the transport reports
                // Stopped, IsDisconnected stays false.
                string transportState = "";
                bool isStaticZone = false;
                Action evaluateIsDisconnected = () =>
                {
                    // A non-static zone whose transport is Stopped and which is not in standby
                    // counts as disconnected; a static zone, any other transport state, or standby
                    // gives false.
                    this.IsDisconnected = !isStaticZone && transportState == "Stopped" && !this.IsStandby;
                };
                disposable.Add(listener.ZoneReceiver.ToObservable().Subscribe(
                    value =>
                    {
                        isStaticZone = value.IsStatic;
                        evaluateIsDisconnected();
                    }));
                disposable.Add(listener.Standby.ToObservable().Subscribe(
                    value => {
                        IsStandby = value == EStandby.eAllInStandby;
                        evaluateIsDisconnected();
                    }));
                // The controller is owned by this view model and is released together with its
                // subscriptions.
                this.roomController = listener.CreateController();
                this.disposable.Add(this.roomController.TransportState.ToObservable().Subscribe(
                    value =>
                    {
                        transportState = value;
                        evaluateIsDisconnected();
                    } ));
                this.disposable.Add(this.roomController);
            }

            public bool IsStandby
            {
                get { return this.isStandby; }
                private set { this.SetProperty(ref this.isStandby, value); }
            }
            public bool IsDisconnected
            {
                get { return this.isDisconnected; }
                private set { this.SetProperty(ref this.isDisconnected, value); }
            }

            public IStandardRoom Room { get { return this.listener; } }
            /// <summary>
            /// Returns an empty string rather than null when no listener is held.
            /// </summary>
            public string Name { get { return this.listener?.Name ?? string.Empty; } }

            public ICommand CommandUnGroup
            {
                get
                {
                    return new MvxCommand(() =>
                    {
                        this.listener.UnGroup();
                    });
                }
            }

            public ICommand CommandReconnect
            {
                get
                {
                    return new MvxCommand(() =>
                    {
                        // Regrouping with the parent room is skipped once this view model has been
                        // disposed.
                        if (!this.disposable.IsDisposed)
                        {
                            this.listener.GroupWith(this.parent);
                        }
                    } );
                }
            }

            public void SetStandby(bool standby)
            {
                if (this.disposable.IsDisposed) return;
                // Nothing is sent when the listener is already in the requested state. When it is
                // leaving standby, it is woken first and then regrouped with the parent: with
                // IsStandby true, SetStandby(false) gives listener.SetStandby(false) followed by
                // GroupWith(parent).
                if (standby != this.IsStandby)
                {
                    bool reconnectAfterStandby = this.IsStandby;
                    this.listener.SetStandby(standby);
                    if (reconnectAfterStandby)
                    {
                        this.listener.GroupWith(this.parent);
                    }
                }
            }

            public ICommand CommandStandby
            {
                get
                {
                    return new MvxCommand(() =>
                    {
                        SetStandby(!IsStandby);
                    });
                }
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.disposable.Dispose();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

        }

        /// <summary>
        /// Reports the listener list of whichever zone sender is current; a null sender or a null
        /// listener set is reported as one empty list.
        /// </summary>
        internal class ListenersWatcher : IDisposable
        {
            private CompositeDisposable compositeDisposable;
            public ListenersWatcher(IWatchable<IZoneSender> zoneSender, Action<IEnumerable<IStandardRoom>> callback)
            {
                this.compositeDisposable = new CompositeDisposable();
                // Switch unsubscribes from the previous sender's listeners when a new sender
                // arrives, so only the latest sender's lists reach the callback.
                this.compositeDisposable.Add( zoneSender.ToObservable()
                    .Select(sender => sender?.Listeners?.ToObservable() ?? Observable.Return(Enumerable.Empty<IStandardRoom>()))
                    .Switch().Subscribe(itm =>
                    {
                        if (this.compositeDisposable.IsDisposed) return; // there may be pending calls.
                        callback(itm);
                    } ));
            }

            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    this.compositeDisposable.Dispose();
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
