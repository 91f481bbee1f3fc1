/*
 * Lists every room in the house for room selection, keeping one observable RoomItem per room in
 * the house's order. It registers as an ordered watcher of the house rooms on the model's
 * watchable thread, and the add, move and remove callbacks mirror that ordered list by index.
 * Choosing a room stores it, publishes a MessageRoomSet message and closes the view. Other
 * commands refresh the model, put every room and its listeners in standby, or close. The refresh,
 * set and standby actions are tracked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Kazoo.Core
{
    using Kazoo.Core.ViewModels.Types;

    using MvvmCross.Core.ViewModels;
    using MvvmCross.Platform;
    using MvvmCross.Plugins.Messenger;

    using CyreTro.Os.App;

    public class RoomsViewModel : SuspendableMvxViewModel, IOrderedWatcher<IStandardRoom>, IDisposable
    {
        private readonly IModel iModel;
        private IStandardRoom iRoom;
        private bool isEmpty;
        private bool disposed;
        private ObservableCollection<RoomItem> observableRooms;

        public RoomsViewModel(IModel aModel)
        {
            this.iModel = aModel;
            this.observableRooms = new ObservableCollection<RoomItem>();
            // Registration runs on the watchable thread, and Dispose removes it through the same
            // thread.
            this.iModel.WatchableThread.Schedule(() =>
            {
                aModel.House.Rooms.AddWatcher(this);
            });

            this.iModel.Refresh();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                return;
            }

            if (this.disposed)
            {
                return;
            }

            this.disposed = true;

            // Each item is unsubscribed before disposal, so its change events no longer reach this
            // view model.
            this.iModel.WatchableThread.Execute(() => this.iModel.House.Rooms.RemoveWatcher(this));

            if (this.observableRooms == null)
            {
                return;
            }

            foreach (var room in this.observableRooms)
            {
                room.PropertyChanged -= this.WhenRoomItemChanges;
                room.Dispose();
            }
            
            this.observableRooms = null;
        }

        public IStandardRoom Room => this.iRoom;

        public int RoomCount => this.observableRooms.Count;

        public IEnumerable<RoomItem> Rooms => this.observableRooms;

        public bool IsEmpty
        {
            get
            {
                return this.isEmpty;
            }
            private set
            {
                this.SetProperty(ref this.isEmpty, value);
            }
        }

        public ICommand CommandRefresh
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        this.iModel.Refresh();
                        this.iModel.Track("RoomsAction", new Dictionary<string, string> { { "Action", "Refresh" } });
                    });
            }
        }

        public ICommand CommandClose
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        this.Close(this);
                    });
            }
        }

        public ICommand CommandSet
        {
            get
            {
                return new MvxCommand<RoomItem>(r =>
                {
                    if (r == null)
                    {
                        return;
                    }
                    this.UpdateRoom(r);

                    this.iModel.Track("RoomsAction", new Dictionary<string, string> { { "Action", "Set" } });
                });
            }
        }

        public ICommand CommandStandbyAll
        {
            get
            {
                return new MvxCommand(() =>
                {
                    // Each room's listeners are put in standby before the room itself.
                    foreach (var item in this.observableRooms)
                    {
                        foreach (var listener in item.Listeners)
                        {
                            listener.SetStandby(true);
                        }

                        item.Room.SetStandby(true);
                    }

                    this.iModel.Track("RoomsAction", new Dictionary<string, string> { { "Action", "StandbyAll" } });
                });
            }
        }
        
        /// <summary>
        /// Open, initialised and close need no action; the list is built only from the add, move
        /// and remove calls.
        /// </summary>
        public void OrderedOpen()
        {
        }

        public void OrderedInitialised()
        {
        }

        public void OrderedAdd(IStandardRoom aItem, uint aIndex)
        {
            var newRoom = new RoomItem(this.iModel, aItem);
            newRoom.PropertyChanged += this.WhenRoomItemChanges;
            // The index comes from the ordered source as a uint and is cast to int. Inserting at
            // that position keeps the list in source order.
            this.observableRooms.Insert((int)aIndex, newRoom);
            // Collection changes do not notify RoomCount on this view model, so it is raised by
            // name and IsEmpty is recomputed from the new count.
            this.RaisePropertyChanged("RoomCount");
            this.IsEmpty = this.RoomCount == 0;
        }

        public void OrderedMove(IStandardRoom aItem, uint aFrom, uint aTo)
        {
            // A move only shifts existing items and leaves the count unchanged, so RoomCount and
            // IsEmpty are untouched.
            this.observableRooms.Move((int)aFrom, (int)aTo);
        }

        public void OrderedRemove(IStandardRoom aItem, uint aIndex)
        {
            // The item is taken before removal so it can be unsubscribed and disposed afterwards.
            var removed = this.observableRooms[(int)aIndex];
            this.observableRooms.RemoveAt((int)aIndex);
            removed.PropertyChanged -= this.WhenRoomItemChanges;
            removed.Dispose();
            removed = null;
            this.RaisePropertyChanged("RoomCount");
            this.IsEmpty = this.RoomCount == 0;
        }

        public void OrderedClose()
        {
        }

        private void WhenRoomItemChanges(object sender, PropertyChangedEventArgs e)
        {
            var updated = sender as RoomItem;
            var index = this.observableRooms.IndexOf(updated);
            // Assigning the item back to its own index raises a replace notification. Lists bound
            // to the collection then redraw that row whenever any of its properties change.
            this.observableRooms[index] = updated;
        }

        private void UpdateRoom(RoomItem aRoom)
        {
            // The chosen room is stored and raised, then published to messenger subscribers before
            // the view closes.
            this.iRoom = aRoom.Room;
            this.RaisePropertyChanged(() => this.Room);

            IMvxMessenger messenger = Mvx.Resolve<IMvxMessenger>();
            messenger.Publish<MessageRoomSet>(new MessageRoomSet(this, aRoom.Room));

            this.Close(this);
        }
    }
}
