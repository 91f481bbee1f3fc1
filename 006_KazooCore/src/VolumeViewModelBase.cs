/*
 * Presents volume controls for the current room and, when several volume controllers exist, one
 * row per controller. A watcher on the model's room rebuilds a ZoneVolumeControllers for each new
 * room, and a watcher on its Volumes list rebuilds the rows and picks the first controller as
 * master and active one. CreateVolume then tracks the active controller's HasVolume, and only
 * while it is true also its Mute, Volume and VolumeLimit, copying each value into a field and
 * raising a property change. Each RoomVolumeItem runs the same HasVolume, Mute and Volume tracking
 * for its own controller. VirtualListAdapter puts a fixed array of leading items in front of a
 * VirtualSnapshot, converting and caching snapshot items as they load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MvvmCross.Core.ViewModels;
using CyreTro.Os.App;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    /// <summary>
    /// Holds at most one room controller and one active volume controller at a time, together with
    /// the watchers on them. Every switch first disposes the old watchers and zeroes the shown
    /// values, so callbacks from a previous controller cannot keep writing into the fields.
    /// </summary>
    public abstract class VolumeViewModelBase : SuspendableMvxViewModel, IDisposable, IModalViewModel
    {
        private readonly IModel iModel;
        private readonly IDisposable iWatcher;
        private readonly RoomVolumeName iRoomVolumeName;
        private readonly IList<RoomVolumeItem> iRoomVolumeItems;
        /// <summary>
        /// Watcher on the room controller's Volumes list; replaced on each room change.
        /// </summary>
        private IDisposable iVolumeControllersWatcher;
        /// <summary>
        /// Watcher on the active controller's HasVolume; it creates and disposes the three property
        /// watchers below.
        /// </summary>
        private IDisposable iHasVolumeWatcher;
        /// <summary>
        /// Set only while the room is non-null; disposing it also clears the active volume
        /// controller.
        /// </summary>
        private ZoneVolumeControllers iController;
        private IDisposable iMuteWatcher;
        private bool iMute;
        private IDisposable iVolumeWatcher;
        /// <summary>
        /// Target of the view model's mute and step commands; null while no controller is chosen,
        /// which turns those commands into no-ops.
        /// </summary>
        private IVolumeController iActiveVolumeController;
        private IDisposable iVolumeLimitWatcher;
        private uint iVolumeLimit;
        private uint iVolume;
        private bool iIsMultiroom;
        private bool iHasVolume;
        private bool disposed;

        /// <summary>
        /// Subscribes to room changes through UpdateRoom; the rows collection and the shared
        /// RoomVolumeName exist before that watcher is created.
        /// </summary>
        public VolumeViewModelBase(IModel aModel)
        {
            this.iModel = aModel;
            this.iRoomVolumeItems = new ObservableCollection<RoomVolumeItem>();
            this.iRoomVolumeName = new RoomVolumeName();
            this.iWatcher = aModel.Room.CreateWatcher(this.UpdateRoom);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Acts only when disposing is true, and the disposed flag makes repeat calls do nothing.
        /// Rows are disposed before the controller, and the room watcher last, so no room update
        /// can rebuild state during teardown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!this.disposed)
                {
                    this.disposed = true;

                    // dispose managed objects

                    this.DisposeRoomVolumeItems();
                    this.DisposeExistingController();
                    this.iWatcher.Dispose();
                }
            }
        }

        public bool Mute { get { return this.iMute; } }

        public uint Volume { get { return this.iVolume; } }

        public bool HasVolume { get { return this.iHasVolume; } }

        public bool IsMultiroom { get { return this.iIsMultiroom; } }

        public uint VolumeLimit { get { return this.iVolumeLimit; } }

        /// <summary>
        /// Fixed lower bound of the volume range; it is raised once each time a controller reports
        /// HasVolume true.
        /// </summary>
        public uint VolumeMin { get { return 0; } }

        /// <summary>
        /// Builds a new command on every get. The bool argument is sent as the mute state as it is;
        /// Mute itself changes only when the controller's Mute watcher reports back.
        /// </summary>
        public ICommand CommandMute
        {
            get
            {
                return new MvxCommand<bool>(mute =>
                {
                    if (this.iActiveVolumeController != null)
                    {
                        this.iActiveVolumeController.SetMute(mute);
                    }
                });
            }
        }

        /// <summary>
        /// Steps the active controller's volume up; the new value reaches Volume only through the
        /// Volume watcher.
        /// </summary>
        public ICommand CommandIncrement
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.iActiveVolumeController != null)
                    {
                        this.iActiveVolumeController.VolumeInc();
                    }
                });
            }
        }

        /// <summary>
        /// Steps the active controller's volume down; the new value reaches Volume only through the
        /// Volume watcher.
        /// </summary>
        public ICommand CommandDecrement
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.iActiveVolumeController != null)
                    {
                        this.iActiveVolumeController.VolumeDec();
                    }
                });
            }
        }

        public IList<RoomVolumeItem> RoomVolumeItems
        {
            get { return this.iRoomVolumeItems; }
        }

        /// <summary>
        /// Rows without volume are ignored. IsMaster is copied from the row before CreateVolume
        /// runs, because CreateVolume sets only the name and then marks rows selected by comparing
        /// both name and master flag.
        /// </summary>
        public ICommand CommandSelect
        {
            get
            {
                return new MvxCommand<RoomVolumeItem>(selectedRoomVolumeItem =>
                {
                    if (selectedRoomVolumeItem.HasVolume)
                    {
                        this.iRoomVolumeName.IsMaster = selectedRoomVolumeItem.RoomVolumeName.IsMaster;
                        this.RaisePropertyChanged(() => RoomVolumeName);
                        this.CreateVolume(selectedRoomVolumeItem.VolumeController);
                    }
                });
            }
        }

        /// <summary>
        /// Disposes each row so its watchers stop, then empties the observable collection, which
        /// notifies any bound view.
        /// </summary>
        private void DisposeRoomVolumeItems()
        {
            foreach(var item in this.iRoomVolumeItems)
            {
                item.Dispose();
            }
            this.iRoomVolumeItems.Clear();
        }

        public RoomVolumeName RoomVolumeName
        {
            get { return iRoomVolumeName; }
        }

        /// <summary>
        /// Runs on each room change: tears down all rows and the old controller first, and builds
        /// nothing when the room is null, leaving zeroed values and no active controller.
        /// </summary>
        private void UpdateRoom(IModelRoom aModelRoom)
        {
            this.DisposeRoomVolumeItems();
            this.DisposeExistingController();

            if (aModelRoom.Room != null)
            {
                this.iController = new ZoneVolumeControllers(this.iModel.WatchableThread, aModelRoom.Room);
                // Rebuilds everything on each change of the controller list. With none, no
                // controller is active; with one, it becomes active without rows; with more, rows
                // are built and the first is the master.
                this.iVolumeControllersWatcher = this.iController.Volumes.CreateWatcher(delegate(IEnumerable<IVolumeController> volumes)
                {
                    this.DisposeRoomVolumeItems();
                    this.SetEmptyVolumeProperties();
                    this.DisposeExistingVolumePropertyWatchers();
                    this.DisposeHasVolumeWatcher();

                    this.iIsMultiroom = false;
                    this.iActiveVolumeController = null;
                    if (volumes.Any())
                    {
                        // Example: three controllers A, B and C give count 3, so IsMultiroom is
                        // true, A becomes active as master, and three rows are added with only A
                        // selected.
                        int count = volumes.Count();

                        this.iIsMultiroom = count > 1;
                        if (this.iIsMultiroom)
                        {
                            List<IVolumeController> volumeList = volumes.ToList();

                            this.iRoomVolumeName.IsMaster = true;
                            // CreateVolume runs before any row is added, so its selection loop
                            // sees an empty collection; that is why the loop below works out each
                            // row's IsSelected itself.
                            this.CreateVolume(volumeList[0]);
                            this.RaisePropertyChanged(() => RoomVolumeName);

                            for (int i = 0; i < volumeList.Count; i++)
                            {
                                IVolumeController volume = volumeList[i];
                                // Only the first controller is the master, so two rows with the
                                // same name still differ by the master flag in the selection test.
                                bool isMaster = (i == 0);

                                bool isVolumeSelected = (volume.Name == this.iRoomVolumeName.Name && isMaster == this.iRoomVolumeName.IsMaster);

                                var item = new RoomVolumeItem(volume, isMaster);
                                item.IsSelected = isVolumeSelected;
                                this.iRoomVolumeItems.Add(item);
                            }
                        }
                        else if (count == 1)
                        {
                            // A single controller is made active directly with no rows;
                            // RoomVolumeName keeps whatever IsMaster value it held before.
                            this.CreateVolume(volumes.ElementAt(0));
                        }
                    }

                    // Raised on every list change, including the empty case, so the view drops
                    // stale rows and the multiroom state.
                    RaisePropertyChanged(() => this.RoomVolumeItems);
                    RaisePropertyChanged(() => this.IsMultiroom);
                });
                
            }
        }

        /// <summary>
        /// Switches the active controller: zeroes the values, drops the old watchers, stores the
        /// new controller and its name, re-marks row selection, then watches HasVolume. IsMaster
        /// must already be set by the caller.
        /// </summary>
        private void CreateVolume(IVolumeController aVolumeController)
        {
            SetEmptyVolumeProperties();
            DisposeExistingVolumePropertyWatchers();
            DisposeHasVolumeWatcher();

            this.iActiveVolumeController = aVolumeController;
            this.iRoomVolumeName.Name = aVolumeController.Name;
            this.RaisePropertyChanged(() => RoomVolumeName);
            foreach (var item in this.RoomVolumeItems)
            {
                item.IsSelected = (item.RoomVolumeName.Name == this.iRoomVolumeName.Name && item.RoomVolumeName.IsMaster == this.iRoomVolumeName.IsMaster);
            }

            // Each HasVolume report first disposes the old property watchers, so a false, true,
            // true sequence never leaves two sets of watchers. HasVolume is stored and raised only
            // after the other values have been set or cleared.
            this.iHasVolumeWatcher = aVolumeController.HasVolume.CreateWatcher(delegate(bool hasVolume)
            {
                DisposeExistingVolumePropertyWatchers();
                if (hasVolume)
                {
                    this.iMuteWatcher = aVolumeController.Mute.CreateWatcher(delegate(bool m)
                    {
                        this.iMute = m;
                        this.RaisePropertyChanged(() => Mute);
                        
                    });

                    this.iVolumeWatcher = aVolumeController.Volume.CreateWatcher(delegate(uint v)
                    {
                        this.iVolume = v;
                        this.RaisePropertyChanged(() => Volume);
                        
                    });

                    this.iVolumeLimitWatcher = aVolumeController.VolumeLimit.CreateWatcher(delegate(uint vl)
                    {
                        this.iVolumeLimit = vl;
                        this.RaisePropertyChanged(() => VolumeLimit);
                        
                    });

                    this.RaisePropertyChanged(() => VolumeMin);
                }
                else
                {
                    // Without volume, Mute, Volume and VolumeLimit all read false or 0 instead of
                    // keeping the last known values.
                    SetEmptyVolumeProperties();
                }
                this.iHasVolume = hasVolume;
                this.RaisePropertyChanged(() => HasVolume);
            });
        }

        /// <summary>
        /// Order matters: property watchers go before the HasVolume watcher that creates them, and
        /// the list watcher goes before the room controller that owns the list.
        /// </summary>
        private void DisposeExistingController()
        {
            this.SetEmptyVolumeProperties();
            this.DisposeExistingVolumePropertyWatchers();
            this.DisposeHasVolumeWatcher();

            if (this.iVolumeControllersWatcher != null)
            {
                this.iVolumeControllersWatcher.Dispose();
                this.iVolumeControllersWatcher = null;
            }
            if (this.iController != null)
            {
                this.iController.Dispose();
                this.iController = null;
                this.iActiveVolumeController = null;
            }
        }

        private void DisposeHasVolumeWatcher()
        {
            if (this.iHasVolumeWatcher != null)
            {
                this.iHasVolumeWatcher.Dispose();
                this.iHasVolumeWatcher = null;
            }
        }

        /// <summary>
        /// Raises a change for each property even when the value was already zero, so a bound view
        /// always redraws after a switch.
        /// </summary>
        private void SetEmptyVolumeProperties()
        {
            this.iMute = false;
            this.RaisePropertyChanged(() => Mute);
            this.iVolume = 0;
            this.RaisePropertyChanged(() => Volume);
            this.iVolumeLimit = 0;
            this.RaisePropertyChanged(() => VolumeLimit);
        }

        private void DisposeExistingVolumePropertyWatchers()
        {
            if (this.iMuteWatcher != null)
            {
                this.iMuteWatcher.Dispose();
                this.iMuteWatcher = null;
            }
            if (this.iVolumeWatcher != null)
            {
                this.iVolumeWatcher.Dispose();
                this.iVolumeWatcher = null;
            }
            if (this.iVolumeLimitWatcher != null)
            {
                this.iVolumeLimitWatcher.Dispose();
                this.iVolumeLimitWatcher = null;
            }
        }
    }

    /// <summary>
    /// Mutable name and master flag; the view model keeps one instance and changes it in place,
    /// then raises RoomVolumeName with the same reference.
    /// </summary>
    public class RoomVolumeName
    {
        public RoomVolumeName() { }

        public RoomVolumeName(bool aIsMaster, string aName)
        {
            this.IsMaster = aIsMaster;
            this.Name = aName;
        }

        public bool IsMaster { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One row per controller in a multiroom room, mirroring that controller's HasVolume, Mute and
    /// Volume for display and sending mute and step commands straight to it.
    /// </summary>
    public class RoomVolumeItem : IDisposable, INotifyPropertyChanged
    {
        private IDisposable iHasVolumeWatcher;
        private IDisposable iMuteWatcher;
        private IDisposable iVolumeWatcher;

        private bool iMute;
        private uint iVolume;
        private IVolumeController iVolumeController;
        private RoomVolumeName iRoomVolumeName;
        private bool iIsSelected;

        private bool isDisposed;

        public RoomVolumeItem(IVolumeController aVolumeController, bool aIsMaster)
        {
            this.iVolumeController = aVolumeController;
            // The name is copied once here, so later selection tests compare against the name the
            // controller had when the row was built.
            this.iRoomVolumeName = new RoomVolumeName(aIsMaster, aVolumeController.Name);

            this.RaisePropertyChanged(new PropertyChangedEventArgs("RoomVolumeName"));

            // Like the view model, drops the old Mute and Volume watchers on every HasVolume
            // report, and zeroes both values when there is no volume.
            this.iHasVolumeWatcher = aVolumeController.HasVolume.CreateWatcher(delegate (bool hasVolume)
            {
                DisposeExistingVolumePropertyWatchers();
                if (hasVolume)
                {
                    this.iMuteWatcher = aVolumeController.Mute.CreateWatcher(delegate (bool m)
                    {
                        this.iMute = m;
                        this.RaisePropertyChanged(new PropertyChangedEventArgs("Mute"));

                    });

                    this.iVolumeWatcher = aVolumeController.Volume.CreateWatcher(delegate (uint v)
                    {
                        this.iVolume = v;
                        this.RaisePropertyChanged(new PropertyChangedEventArgs("Volume"));

                    });

                }
                else
                {
                    this.iMute = false;
                    this.RaisePropertyChanged(new PropertyChangedEventArgs("Mute"));
                    this.iVolume = 0;
                    this.RaisePropertyChanged(new PropertyChangedEventArgs("Volume"));
                }

                // HasVolume is stored through a scheduled action, and the isDisposed check keeps a
                // row that was disposed in the meantime from changing or raising anything.
                aVolumeController.HasVolume.Schedule(() =>
                {
                    if (!isDisposed)
                    {
                        this.HasVolume = hasVolume;
                        this.RaisePropertyChanged(new PropertyChangedEventArgs("HasVolume"));
                    }
                });
            });
        }

        public bool HasVolume { get; set; }

        private void DisposeExistingVolumePropertyWatchers()
        {
            if (this.iMuteWatcher != null)
            {
                this.iMuteWatcher.Dispose();
                this.iMuteWatcher = null;
            }
            if (this.iVolumeWatcher != null)
            {
                this.iVolumeWatcher.Dispose();
                this.iVolumeWatcher = null;
            }
        }

        /// <summary>
        /// Sets the flag before disposing the watchers, so an action already scheduled from the
        /// HasVolume watcher sees the row as disposed.
        /// </summary>
        public void Dispose()
        {
            this.isDisposed = true;
            this.DisposeExistingVolumePropertyWatchers();

            if (this.iHasVolumeWatcher != null)
            {
                this.iHasVolumeWatcher.Dispose();
                this.iHasVolumeWatcher = null;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(PropertyChangedEventArgs args)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, args);
            }
        }

        public RoomVolumeName RoomVolumeName
        {
            get { return this.iRoomVolumeName; }
        }

        public bool Mute { get { return this.iMute; } }

        public uint Volume { get { return this.iVolume; } }

        public IVolumeController VolumeController
        {
            get { return this.iVolumeController; }
        }

        /// <summary>
        /// Set by the view model during row building and on every CreateVolume; the change is
        /// always raised, even when the value stays the same.
        /// </summary>
        public bool IsSelected
        {
            get { return iIsSelected; }
            set
            {
                this.iIsSelected = value;

                this.RaisePropertyChanged(new PropertyChangedEventArgs("IsSelected"));
            }
        }

        /// <summary>
        /// Ignores the bool argument. It flips the local mute value and sends the result, and the
        /// Mute watcher then replaces iMute with whatever the controller reports.
        /// </summary>
        public ICommand CommandMute
        {
            get
            {
                return new MvxCommand<bool>(mute =>
                {
                    if (this.iVolumeController != null)
                    {
                        this.iMute = !this.iMute;
                        this.iVolumeController.SetMute(this.iMute);
                    }
                });
            }
        }

        public ICommand CommandIncrement
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.iVolumeController != null)
                    {
                        this.iVolumeController.VolumeInc();
                    }
                });
            }
        }

        public ICommand CommandDecrement
        {
            get
            {
                return new MvxCommand(() =>
                {
                    if (this.iVolumeController != null)
                    {
                        this.iVolumeController.VolumeDec();
                    }
                });
            }
        }

    }

    /// <summary>
    /// Allows you to wrap the elements of one list inside another, the second can be shorter.
    /// This is used so we can show a collection of info about a virtual list
    /// </summary>
    public class VirtualListAdapter<TDest, TSource> : IList<TDest>, System.Collections.IList, System.Collections.Specialized.INotifyCollectionChanged
    {
        /// <summary>
        /// Leading items shown before any snapshot item; adapter index i below its Length maps
        /// straight to this array.
        /// </summary>
        private readonly TDest[] iDefaultList;
        private readonly VirtualSnapshot<TSource> iSnapshot;
        /// <summary>
        /// Converts a loaded snapshot item into a display item. It gets the adapter, the adapter
        /// index (not the snapshot index) and the source item.
        /// </summary>
        private readonly Func<VirtualListAdapter<TDest, TSource>, int, TSource, TDest> iFunc;
        /// <summary>
        /// Keyed by adapter index; only converted snapshot items are stored, never leading items or
        /// unloaded reads.
        /// </summary>
        private readonly Dictionary<int, TDest> iCache;
        /// <summary>
        /// Fixed at construction: array length plus the snapshot's Count at that moment, which
        /// reads 0 from a disposed snapshot. Later snapshot changes do not alter it.
        /// </summary>
        private readonly int iCount;

        /// <summary>
        /// List of only leading items: there is no snapshot, and the converter is never reached for
        /// indexes inside the array.
        /// </summary>
        public VirtualListAdapter(TDest[] aDefaultList)
            : this(aDefaultList, null, (s, i, u) => default(TDest))
        {

        }

        /// <summary>
        /// No leading items, so adapter indexes equal snapshot indexes.
        /// </summary>
        public VirtualListAdapter(VirtualSnapshot<TSource> aSnapshot, Func<VirtualListAdapter<TDest, TSource>, int, TSource, TDest> aFunc)
            : this(new TDest[0], aSnapshot, aFunc)
        {

        }

        public VirtualListAdapter(TDest[] aDefaultList, VirtualSnapshot<TSource> aSnapshot, Func<VirtualListAdapter<TDest, TSource>, int, TSource, TDest> aFunc)
        {
            this.iDefaultList = aDefaultList;
            this.iSnapshot = aSnapshot;
            this.iFunc = aFunc;
            this.iCache = new Dictionary<int, TDest>();
            this.iCount = aDefaultList.Length + (aSnapshot == null ? 0 : aSnapshot.Count);

            if (this.iSnapshot != null)
            {
                // Replace events from the snapshot arrive here after it has cached the item, and
                // are moved to adapter indexes before being passed on.
                iSnapshot.CollectionChanged += (sender, e) => RaiseCollectionChanged(e);
            }
        }

        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        /// <summary>
        /// Resolves an index in this order: a negative index gives default, then the leading array,
        /// then the cache, then the snapshot. An unloaded snapshot item comes back as default and
        /// starts an asynchronous read there.
        /// </summary>
        public TDest this[int index]
        {
            get
            {
                if (index < 0)
                {
                    return default(TDest);
                }

                // its a global, and there are always some to show
                if (index < this.iDefaultList.Length)
                {
                    return this.iDefaultList[index];
                }

                if (this.iCache.ContainsKey(index))
                {
                    return this.iCache[index];
                }
    
                Do.Assert(iSnapshot != null);
                // Example: with two leading items, adapter index 5 reads snapshot index 3.
                var snapshotIndex = index - this.iDefaultList.Length;
                var read = this.iSnapshot[snapshotIndex];
                // A read equal to default(TSource) counts as not loaded yet and is not cached, so
                // the next call asks the snapshot again and converts once the item exists.
                if (EqualityComparer<TSource>.Default.Equals(read, default(TSource)))
                {
                    return default(TDest);
                }
                var item = this.iFunc(this, index, read);
                this.iCache[index] = item;
                return item;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        object System.Collections.IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Only Replace events are rebuilt; other actions pass through with snapshot indexes as
        /// they are. New items come from this indexer, which converts and caches them now that the
        /// snapshot holds them, and old items are reported as default.
        /// </summary>
        protected void RaiseCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                // Example: two leading items and a snapshot Replace of one item at 3 give Range(5,
                // 1); this[5] reads snapshot index 3, converts it and caches it, and the event
                // reports it at index 5.
                args = new System.Collections.Specialized.NotifyCollectionChangedEventArgs(
                    System.Collections.Specialized.NotifyCollectionChangedAction.Replace,
                    Enumerable.Range(args.NewStartingIndex + this.iDefaultList.Length, args.NewItems.Count).Select(i => this[i]).ToList(),
                    Enumerable.Range(args.OldStartingIndex + this.iDefaultList.Length, args.OldItems.Count).Select(i => default(TDest)).ToList(),
                    args.NewStartingIndex + this.iDefaultList.Length);
            }

            if (this.CollectionChanged != null)
            {
                this.CollectionChanged(this, args);
            }
        }

        #region Unsupported Methods

        /// <summary>
        /// The long variant of Add. We don't support adding.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public int Add(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The long variant of Contains. We don't support this.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public bool Contains(object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The long variant of IndexOf. We are's sure what we'd do if this is called. Someone wants to get the index of a string in our list.
        /// SnapShots are aync and the string may not be in their as yet. For now we just look to see if its in our global items.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int IndexOf(object value)
        {
            // Only the leading array is searched, so any snapshot item gives -1, the result
            // Array.IndexOf returns for a miss in a zero-based array.
            return Array.IndexOf(this.iDefaultList, value);
        }

        /// <summary>
        /// The long variant of Insert. We don't support this.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The long variant of Remove. We don't support this.
        /// </summary>
        /// <param name="value"></param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void Remove(object value)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize
        {
            get { return true; }
        }

        public void CopyTo(Array array, int index)
        {
            throw new NotSupportedException();
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Indexof. This is not supported. This coudl be supported bu will rework IList
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public int IndexOf(TDest item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Insert. We don't support inserting into a snapshot.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void Insert(int index, TDest item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Remove at. We don't support removing from a snapshot.
        /// </summary>
        /// <param name="index"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Add. We don't support adding to a snapshop.
        /// </summary>
        /// <param name="item"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void Add(TDest item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Clear. You can't clear a snapshot
        /// </summary>
        /// <exception cref="NotSupportedException"></exception>
        public void Clear()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Contains. This is ofcurse not supported but remove.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public bool Contains(TDest item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Copy To. We don't support this.
        /// </summary>
        /// <param name="array"></param>
        /// <param name="arrayIndex"></param>
        /// <exception cref="NotSupportedException"></exception>
        public void CopyTo(TDest[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Remove. This is not supported.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// <exception cref="NotSupportedException"></exception>
        public bool Remove(TDest item)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Supported Methods

        /// <summary>
        /// Get the count. This looks up the number of items in the snapshot and adds the number of global items.
        /// </summary>
        public int Count
        {
            get
            {

                // Returns the value fixed in the constructor and does not query the snapshot
                // again.
                return this.iCount;
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// This is the IEnumerable iterator. 
        /// </summary>
        /// <returns></returns>
        public IEnumerator<TDest> GetEnumerator()
        {
            throw new NotSupportedException();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            throw new NotSupportedException();
        }

        #endregion

    }
}
