/*
 * Publishes the volume controllers for a room that may lead a zone: an ordered list and a single
 * master controller. With no listeners, the room's own controller is the master. Once the room's
 * zone sender has listeners, a master made by the sender is inserted at index 0 ahead of the
 * room's controller, and each listener room gets its own controller. The class watches the room's
 * ZoneSender, then that sender's HasListeners, and while listeners exist it registers itself on
 * the sender's Listeners so that add, move and remove calls are mirrored into the controller list.
 * The room controller is added through thread.Schedule, and Dispose calls thread.Assert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App
{
    internal class ZoneVolumeControllerProvider
        : IZoneVolumeControllerProvider
        , IDisposable
        , IOrderedWatcher<IStandardRoom>
    {
        /// <summary>
        /// Key passed to the Watchable that holds the master controller.
        /// </summary>
        private const string kMasterKey = "master-volume-controller";

        readonly IStandardRoom room;
        readonly Watchable<IVolumeController> watchableMasterVolumeController;
        readonly WatchableOrdered<IVolumeController> watchableVolumeControllers;
        readonly IWatchableThread thread;

        IDisposable senderWatcher;
        IDisposable hasListenersWatcher;

        IVolumeController roomVolumeController;
        IVolumeController masterVolumeController;
        IZoneSender sender;
        /// <summary>
        /// True while this instance is registered on sender.Listeners. Every path that switches
        /// sender or disposes checks it and removes the registration once.
        /// </summary>
        bool isWatchingListeners;
        /// <summary>
        /// Listener controllers keyed by room Id, used by VolumeControllerForRoom and by the
        /// ordered-watcher callbacks.
        /// </summary>
        Dictionary<string, IVolumeController> listenerVolumeControllers;

        bool disposed;

        public ZoneVolumeControllerProvider(
            IWatchableThread thread,
            IStandardRoom room
            )
        {
            // The thread used here is supposed to be the app watchable thread.
            this.thread = thread;
            this.room = room;

            this.isWatchingListeners = false;
            this.listenerVolumeControllers = new Dictionary<string, IVolumeController>();

            // the watchable ordered of volume controllers
            this.watchableVolumeControllers = new WatchableOrdered<IVolumeController>(thread);

            // make a volume controler for the room
            this.roomVolumeController = this.room.CreateVolumeController();

            // and the initial master volume which is the room volume, as there are no listeners to start with.
            this.watchableMasterVolumeController = new Watchable<IVolumeController>(thread, kMasterKey, roomVolumeController);

            // pass the volume controller to the watchable.
            this.thread.Schedule(() =>
            {
                // The add runs later on the thread, and this check skips it if Dispose ran in the
                // meantime.
                if (!disposed)
                {
                    this.watchableVolumeControllers.Add(roomVolumeController, 0);
                }
            });

            this.senderWatcher = this.room.ZoneSender.CreateWatcher(
                sender =>
                {
                    // this.sender still holds the previous sender at this point, which is why
                    // unregistering has to happen before the field is overwritten.
                    if (this.isWatchingListeners)
                    {
                        // unsubscribe
                        this.sender.Listeners.RemoveWatcher(this);
                        this.isWatchingListeners = false;
                    }

                    // the sender from the zone sender service for this room.
                    this.sender = sender;

                    // Dropping the old HasListeners watcher stops the previous sender's callbacks
                    // before WatchSender subscribes to the new one.
                    if (this.hasListenersWatcher != null)
                    {
                        this.hasListenersWatcher.Dispose();
                        this.hasListenersWatcher = null;
                    }

                    this.WatchSender(sender);
                });
        }

        public IWatchable<IVolumeController> MasterVolumeController { get { return watchableMasterVolumeController; } }

        public IWatchableOrdered<IVolumeController> VolumeControllers { get { return this.watchableVolumeControllers; } }

        /// <summary>
        /// Listener rooms are checked first, then the room's own controller by Id. The master
        /// controller is never returned, and an unknown id gives null.
        /// </summary>
        public IVolumeController VolumeControllerForRoom(string roomId)
        {
            if (this.listenerVolumeControllers.ContainsKey(roomId))
            {
                return this.listenerVolumeControllers[roomId];
            }
            else if (this.roomVolumeController != null && this.roomVolumeController.Id == roomId)
            {
                return this.roomVolumeController;
            }

            return null;
        }

        void WatchSender(IZoneSender sender)
        {
            // watch whether the sender has listeners, and if so, whether the sender's listeners have changed.
            // if they have, update the volume controllers.

            this.hasListenersWatcher = sender.HasListeners.CreateWatcher(
                hasListeners =>
                {
                    // A repeated HasListeners notification unregisters first, so this instance is
                    // never registered on Listeners twice.
                    if (this.isWatchingListeners)
                    {
                        // unsubscribe
                        sender.Listeners.RemoveWatcher(this);
                        this.isWatchingListeners = false;
                    }

                    // The master controller is set up before registering, because OrderedAdd
                    // places listeners at index + 2 after the master and room controllers.
                    if (hasListeners)
                    {
                        this.UpdateWhenHasListeners();

                        // start listening for added / removed events
                        sender.Listeners.AddWatcher(this);
                        this.isWatchingListeners = true;
                    }
                    else
                    {
                        this.UpdateWhenNoListeners();
                    }
                });
        }

        /// <summary>
        /// Returns to the single-room state: listener controllers and the master are removed and
        /// disposed, and the room controller becomes master again.
        /// </summary>
        void UpdateWhenNoListeners()
        {
            // remove all subscribers' volume controllers from the watcher...
            this.ClearListenerVolumeControllers();

            if (masterVolumeController != null)
            {
                // remove the master volume controller from the watcher
                this.watchableVolumeControllers.Remove(this.masterVolumeController);

                this.masterVolumeController.Dispose();
                this.masterVolumeController = null;
            }

            // set the master volume to the room's volume.
            this.watchableMasterVolumeController.Update(this.roomVolumeController);
        }

        void UpdateWhenHasListeners()
        {
            // drop controllers left from a previous sender or a repeated notification
            this.ClearListenerVolumeControllers();

            if (this.masterVolumeController != null)
            {
                this.watchableVolumeControllers.Remove(this.masterVolumeController);

                this.masterVolumeController.Dispose();
            }

            // make a new master volume controller, with listener for if the room is zone leader
            this.masterVolumeController = this.sender.CreateVolumeController();

            // Index 0 puts the master ahead of the room's controller in the ordered list.
            this.watchableVolumeControllers.Add(this.masterVolumeController, 0);

            this.watchableMasterVolumeController.Update(this.masterVolumeController);
        }

        /// <summary>
        /// Each controller leaves the ordered list before it is disposed. The dictionary is cleared
        /// after the loop, since changing it during enumeration would throw.
        /// </summary>
        void ClearListenerVolumeControllers()
        {
            if (listenerVolumeControllers.Count > 0)
            {
                foreach (var vc in listenerVolumeControllers.Select(v => v.Value))
                {
                    this.watchableVolumeControllers.Remove(vc);

                    vc?.Dispose();
                }

                this.listenerVolumeControllers.Clear();
            }
        }


        public void OrderedInitialised()
        {
            // Noop.
        }

        public void OrderedOpen()
        {
            // Not implemented.
        }

        /// <summary>
        /// The first listener (index 0) goes to position 2, after the master and the room
        /// controller. A room id already in the dictionary makes Dictionary.Add throw.
        /// </summary>
        public void OrderedAdd(IStandardRoom newRoom, uint index)
        {
            var id = newRoom.Id;
            var volumeController = newRoom.CreateVolumeController();
            this.listenerVolumeControllers.Add(id, volumeController);
            this.watchableVolumeControllers.Add(volumeController, index + 2); // +2 for master and room, that are already in the watchable
        }

        public void OrderedMove(IStandardRoom roomToMove, uint oldIndex, uint newIndex)
        {
            // Positions shift by two here as in OrderedAdd; the room must already have a
            // controller from OrderedAdd.
            var volumeController = this.listenerVolumeControllers[roomToMove.Id];
            if (volumeController != null)
                this.watchableVolumeControllers.Move(volumeController, newIndex + 2);
        }

        public void OrderedRemove(IStandardRoom roomToRemove, uint index)
        {
            // Removal is by controller, so the index is not needed. The controller is removed from
            // the list, disposed, and then its id is forgotten.
            var volumeController = this.listenerVolumeControllers[roomToRemove.Id];
            this.watchableVolumeControllers.Remove(volumeController);
            volumeController.Dispose();

            this.listenerVolumeControllers.Remove(roomToRemove.Id);
        }

        public void OrderedClose()
        {
            // Not implemented.
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Marks disposed first so a pending scheduled room add does nothing. It then unregisters
        /// and releases watchers and controllers, removing each from the list before disposing it,
        /// and disposes the list last.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.thread.Assert();

                this.disposed = true;

                if (this.isWatchingListeners)
                {
                    this.sender.Listeners.RemoveWatcher(this);
                    this.isWatchingListeners = false;
                }

                hasListenersWatcher?.Dispose();
                hasListenersWatcher = null;

                this.ClearListenerVolumeControllers();

                if (this.masterVolumeController != null)
                {
                    this.watchableVolumeControllers.Remove(this.masterVolumeController);

                    this.masterVolumeController.Dispose();
                }

                // The room controller may be missing from the list if the scheduled add never ran,
                // hence the Contains check before removing it.
                if (this.watchableVolumeControllers.Values.Contains(this.roomVolumeController))
                {
                    this.watchableVolumeControllers.Remove(this.roomVolumeController);
                }

                this.roomVolumeController.Dispose();

                this.senderWatcher.Dispose();

                this.watchableVolumeControllers.Dispose();
            }
        }
    }
}
