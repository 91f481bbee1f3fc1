using System;
using System.Collections.Generic;
using System.Reactive.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Watches with a plain action instead of a watcher class. Each CreateWatcher adds its watcher
    /// at once, so it must be called on the watchable thread; the action then runs there with the
    /// current value and again after each change. Disposing the result removes the watcher, after
    /// which the action is not called again.
    /// </summary>
    public static class WatcherExtensions
    {
        /// <summary>
        /// aId names the watcher for diagnostics only.
        /// </summary>
        public static IDisposable CreateWatcher<T>(this IWatchable<T> aWatchable, Action<T> aAction, string aId = null)
        {
            return new ActionWatcher<T>(aWatchable, aAction);
        }

        /// <summary>
        /// The action also gets whether the value is the first one, given when the watcher is added.
        /// </summary>
        public static IDisposable CreateWatcher<T>(this IWatchable<T> aWatchable, Action<T, bool> aAction)
        {
            bool initial = true;
            return new ActionWatcher<T>(aWatchable, v =>
            {
                bool first = initial;
                initial = false;
                aAction(v, first);
            });
        }

        /// <summary>
        /// The action gets all the items, in order: once the watcher is initialised and after each
        /// add, move and remove.
        /// </summary>
        public static IDisposable CreateWatcher<T>(this IWatchableOrdered<T> aWatchable, Action<IEnumerable<T>> aAction)
        {
            return new OrderedActionWatcher<T>(aWatchable, aAction);
        }

        /// <summary>
        /// The action gets all the items: once the watcher is initialised and after each add and
        /// remove.
        /// </summary>
        public static IDisposable CreateWatcher<T>(this IWatchableUnordered<T> aWatchable, Action<IEnumerable<T>> aAction)
        {
            return new UnorderedActionWatcher<T>(aWatchable, aAction);
        }

        /// <summary>
        /// Each subscription is a CreateWatcher: it gets the current value at once and every change
        /// after, on the watchable thread.
        /// </summary>
        public static IObservable<T> ToObservable<T>(this IWatchable<T> aWatchable)
        {
            return Observable.Create<T>(aObserver => aWatchable.CreateWatcher(aObserver.OnNext));
        }

        public static IObservable<IEnumerable<T>> ToObservable<T>(this IWatchableOrdered<T> aWatchable)
        {
            return Observable.Create<IEnumerable<T>>(aObserver => aWatchable.CreateWatcher(aObserver.OnNext));
        }

        public static IObservable<IEnumerable<T>> ToObservable<T>(this IWatchableUnordered<T> aWatchable)
        {
            return Observable.Create<IEnumerable<T>>(aObserver => aWatchable.CreateWatcher(aObserver.OnNext));
        }

        /// <summary>
        /// Follows the watchable that aSelector picks from each value, giving aDefault while it
        /// picks none; like Switch, the watchable of an earlier value is no longer followed.
        /// </summary>
        public static IObservable<TResult> SwitchSafe<T, TResult>(this IObservable<T> aSource, Func<T, IWatchable<TResult>> aSelector, TResult aDefault)
        {
            return aSource.Select(v => aSelector(v)?.ToObservable() ?? Observable.Return(aDefault)).Switch();
        }

        public static IObservable<IEnumerable<TItem>> SwitchSafe<T, TItem>(this IObservable<T> aSource, Func<T, IWatchableOrdered<TItem>> aSelector, IEnumerable<TItem> aDefault)
        {
            return aSource.Select(v => aSelector(v)?.ToObservable() ?? Observable.Return(aDefault)).Switch();
        }

        private class ActionWatcher<T> : IWatcher<T>, IDisposable
        {
            private readonly IWatchable<T> iWatchable;
            private readonly Action<T> iAction;

            public ActionWatcher(IWatchable<T> aWatchable, Action<T> aAction)
            {
                iWatchable = aWatchable;
                iAction = aAction;
                iWatchable.AddWatcher(this);
            }

            public void ItemOpen(string aId, T aValue)
            {
                iAction(aValue);
            }

            public void ItemUpdate(string aId, T aValue, T aPrevious)
            {
                iAction(aValue);
            }

            public void ItemClose(string aId, T aValue)
            {
            }

            public void Dispose()
            {
                iWatchable.RemoveWatcher(this);
            }
        }

        private class OrderedActionWatcher<T> : IOrderedWatcher<T>, IDisposable
        {
            private readonly IWatchableOrdered<T> iWatchable;
            private readonly Action<IEnumerable<T>> iAction;
            private bool iInitialised;

            public OrderedActionWatcher(IWatchableOrdered<T> aWatchable, Action<IEnumerable<T>> aAction)
            {
                iWatchable = aWatchable;
                iAction = aAction;
                iWatchable.AddWatcher(this);
            }

            public void OrderedOpen()
            {
            }

            public void OrderedInitialised()
            {
                iInitialised = true;
                Changed();
            }

            public void OrderedAdd(T aItem, uint aIndex)
            {
                Changed();
            }

            public void OrderedMove(T aItem, uint aFrom, uint aTo)
            {
                Changed();
            }

            public void OrderedRemove(T aItem, uint aIndex)
            {
                Changed();
            }

            public void OrderedClose()
            {
            }

            /// <summary>
            /// The items added while the watcher opens are reported together, by OrderedInitialised.
            /// </summary>
            private void Changed()
            {
                if (iInitialised)
                {
                    iAction(iWatchable.Values);
                }
            }

            public void Dispose()
            {
                iWatchable.RemoveWatcher(this);
            }
        }

        private class UnorderedActionWatcher<T> : IUnorderedWatcher<T>, IDisposable
        {
            private readonly IWatchableUnordered<T> iWatchable;
            private readonly Action<IEnumerable<T>> iAction;
            private bool iInitialised;

            public UnorderedActionWatcher(IWatchableUnordered<T> aWatchable, Action<IEnumerable<T>> aAction)
            {
                iWatchable = aWatchable;
                iAction = aAction;
                iWatchable.AddWatcher(this);
            }

            public void UnorderedOpen()
            {
            }

            public void UnorderedInitialised()
            {
                iInitialised = true;
                Changed();
            }

            public void UnorderedAdd(T aItem)
            {
                Changed();
            }

            public void UnorderedRemove(T aItem)
            {
                Changed();
            }

            public void UnorderedClose()
            {
            }

            /// <summary>
            /// The items added while the watcher opens are reported together, by
            /// UnorderedInitialised.
            /// </summary>
            private void Changed()
            {
                if (iInitialised)
                {
                    iAction(iWatchable.Values);
                }
            }

            public void Dispose()
            {
                iWatchable.RemoveWatcher(this);
            }
        }
    }
}
