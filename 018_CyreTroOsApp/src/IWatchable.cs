namespace CyreTro.Os.App
{
    /// <summary>
    /// A single value that watchers follow. Watchers are added, removed and told of changes on the
    /// watchable thread, which the watchable also stands for.
    /// </summary>
    public interface IWatchable<T> : IWatchableThread
    {
        string Id { get; }
        T Value { get; }

        /// <summary>
        /// Calls the watcher's ItemOpen with the current value before returning.
        /// </summary>
        void AddWatcher(IWatcher<T> aWatcher);

        /// <summary>
        /// Calls the watcher's ItemClose with the current value before returning.
        /// </summary>
        void RemoveWatcher(IWatcher<T> aWatcher);
    }
}
