using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using CyreTro.Os.App;

namespace Kazoo.Core
{
    /// <summary>
    /// An observable collection that only notifies on an otherwise-scheduled thread, and implementing a self-cleaning
    /// mechanism to remove items that have been notified of changes.
    /// </summary>
    /// <typeparam name="T">The type of the item to collect.</typeparam>
    public class TrulyObservableCollection<T> : ObservableCollection<T>, IDisposable where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Item property changes are batched: the moderator limits dispatch to the kTimeout rate,
        /// and the dispatch runs on the given thread.
        /// </summary>
        public TrulyObservableCollection(IWatchableThread aThread)
        {
            this.iModerator = new ModeratorMaxRate(kTimeout, () => aThread.Schedule(this.DispatchUpdatedItems));
            this.CollectionChanged += this.HandleCollectionChanged;

        }

        private HashSet<T> UpdatedItems { get; } = new HashSet<T>();

        /// <summary>
        /// A default timeout for signalling changes.
        /// </summary>
        private const uint kTimeout = 50;

        private readonly IModerator iModerator;

        public void Dispose()
        {
            this.iModerator.Dispose();
            this.UpdatedItems.Clear();
        }

        /// <summary>
        /// Subscribes to added items and unsubscribes from removed ones, dropping their pending
        /// updates so no notification names an item that has left.
        /// </summary>
        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var subject in e.NewItems.OfType<INotifyPropertyChanged>())
                {
                    subject.PropertyChanged += this.HandleItemPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (var subject in e.OldItems.OfType<INotifyPropertyChanged>())
                {
                    subject.PropertyChanged -= this.HandleItemPropertyChanged;
                    this.UpdatedItems.Remove((T)subject);
                }
            }

            // A Reset carries no OldItems, so pending updates are cleared here; handlers on the
            // cleared items are not removed.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.UpdatedItems.Clear();
            }
        }

        private void HandleItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.UpdatedItems.Add((T)sender);
            this.iModerator.Signal();
        }

        /// <summary>
        /// The pending set is copied and emptied before notifying, so changes raised during the
        /// notifications are batched for the next dispatch.
        /// </summary>
        private void DispatchUpdatedItems()
        {
            var updated = new List<T>(this.UpdatedItems);
            var current = this.ToList();
            this.UpdatedItems.ExceptWith(updated);

            if (updated.Count == 0)
            {
                return;
            }

            // if 10% of the collection changes at once, just blow it out and
            // perform a reset
            if (updated.Count > current.Count * .1)
            {
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
            else
            {
                int index = -1;
                foreach (var item in updated)
                {
                    // An item that changed and then left the list has index -1 and is skipped.
                    index = current.IndexOf(item);
                    if (index > -1)
                    {
                        this.OnCollectionChanged(
                            new NotifyCollectionChangedEventArgs(
                                NotifyCollectionChangedAction.Replace,
                                item,
                                item,
                                index));
                    }
                }
            }
        }
    }

    /// <summary>
    /// A collection adapter, that only notifies on an otherwise-scheduled thread.
    /// </summary>
    /// <typeparam name="T">The type of the item in the list.</typeparam>
    /// <typeparam name="U">The type of the item queried for conversion into T.</typeparam>
    public class TrulyObservableVirtualListAdapter<T, U> : VirtualListAdapter<T, U>, IDisposable
        where T : INotifyPropertyChanged
    {
        /// <summary>
        /// With this constructor there is no snapshot, and the item function only returns
        /// default(T).
        /// </summary>
        public TrulyObservableVirtualListAdapter(IWatchableThread aThread, T[] aDefaultList)
            : this(aThread, aDefaultList, null, (VirtualListAdapter<T, U> s, int i, U b) => default(T))
        {
        }

        public TrulyObservableVirtualListAdapter(
            IWatchableThread aThread, 
            VirtualSnapshot<U> aSnapshot, 
            Func<VirtualListAdapter<T, U>, int, U, T> aFunc)
            : this(aThread, new T[0], aSnapshot, aFunc)
        {
        }


        /// <summary>
        /// The base class needs a static callback, so Trampoline routes it back to this instance's
        /// iFunc.
        /// </summary>
        public TrulyObservableVirtualListAdapter(
            IWatchableThread aThread, 
            T[] aDefaultList, 
            VirtualSnapshot<U> aSnapshot, 
            Func<VirtualListAdapter<T,U>, int, U, T> aFunc)
                : base(
                    aDefaultList,
                    aSnapshot,
                    Trampoline)
        {
            this.iFunc = aFunc;
            // Any item property change leads to a full Reset at most once per kTimeout, raised on
            // the given thread.
            this.iModerator = new ModeratorMaxRate(kTimeout, () => aThread.Schedule(() => this.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset))));

            this.CollectionChanged += this.HandleCollectionChanged;
        }

        public void Dispose()
        {
            this.iModerator.Dispose();
        }

        /// <summary>
        /// This assumes the sender is this adapter type; any other sender makes adapter null and
        /// the call throws.
        /// </summary>
        private static T Trampoline(VirtualListAdapter<T, U> aSender, int aIndex, U aItem)
        {
            TrulyObservableVirtualListAdapter<T, U> adapter = aSender as TrulyObservableVirtualListAdapter<T, U>;

            return adapter.Callback(aIndex, aItem);
        }

        private T Callback(int aIndex, U aItem)
        {
            return this.iFunc(this, aIndex, aItem);
        }

        private void HandleCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                var newItems = e.NewItems.OfType<INotifyPropertyChanged>().ToList();
                foreach (var subject in newItems)
                {
                    subject.PropertyChanged += this.HandleItemPropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                var oldItems = e.OldItems.OfType<INotifyPropertyChanged>().ToList();
                foreach (var subject in oldItems)
                {
                    subject.PropertyChanged -= this.HandleItemPropertyChanged;
                }
            }
        }

        private void HandleItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.iModerator.Signal();
        }
        /// <summary>
        /// Callback function for creating an item from its server-sourced item.
        /// </summary>
        /// <param name="aSender">The object requesting the callback..</param>
        /// <param name="aIndex">The index that the caller would like to fetch.</param>
        /// <param name="aItem">The item from the source snapshot in that position.</param>
        /// <returns>The transformed item.</returns>
        private readonly Func<VirtualListAdapter<T, U>, int, U, T> iFunc;
        private readonly IModerator iModerator;
        /// <summary>
        /// A default timeout for signalling changes.
        /// </summary>
        private const uint kTimeout = 50;

    }
}
