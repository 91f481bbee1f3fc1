/*
 * Links a watchable value to a callback: the constructor subscribes, open and update notifications
 * pass the new value to the action, close is ignored, and Dispose unsubscribes.
 */
using System;

namespace CyreTro.Os.App
{
    public class Binding<T> : IWatcher<T>, IDisposable
    {
        private IWatchable<T> iWatchable;
        private Action<T> iAction;

        public Binding(IWatchable<T> aWatchable, Action<T> aAction)
        {
            iAction = aAction;
            iWatchable = aWatchable;
            iWatchable.AddWatcher(this);
        }

        public void ItemClose(string aId, T aValue)
        {
        }

        public void ItemOpen(string aId, T aValue)
        {
            iAction(aValue);
        }

        /// <summary>
        /// The previous value is not passed on to the action.
        /// </summary>
        public void ItemUpdate(string aId, T aValue, T aPreviousValue)
        {
            iAction(aValue);
        }

        public void Dispose()
        {
            iWatchable.RemoveWatcher(this);
        }
    }
}
