/*
 * Watchable setting that forwards every member to one Watchable starting at default(T); Set
 * returns whatever Update reports.
 */
using CyreTro.Os.App;

namespace Kazoo.Core.Mocking
{
    class MockWatchableSetting<T> : IWatchableSetting<T>
    {
        private Watchable<T> iWatchable;

        public MockWatchableSetting(IWatchableThread aThread)
        {
            // Every instance uses the same fixed id, so Id does not tell settings apart.
            iWatchable = new Watchable<T>(aThread, "MockWatchableSetting.Id", default(T));
        }

        public bool Set(T aValue)
        {
            return iWatchable.Update(aValue);
        }

        public void AddWatcher(IWatcher<T> aWatcher)
        {
            iWatchable.AddWatcher(aWatcher);
        }

        public string Id { get { return iWatchable.Id; } }

        public void RemoveWatcher(IWatcher<T> aWatcher)
        {
            iWatchable.RemoveWatcher(aWatcher);
        }

        public T Value
        {
            get { return iWatchable.Value; }
        }

        public void Assert()
        {
            iWatchable.Assert();
        }

        public void Execute(System.Action aAction)
        {
            iWatchable.Execute(aAction);
        }

        public void Schedule(System.Action aAction)
        {
            iWatchable.Schedule(aAction);
        }
    }
}
