namespace CyreTro.Os.App
{
    /// <summary>
    /// Follows an IWatchableUnordered. Adding the watcher calls UnorderedOpen, UnorderedAdd for
    /// each item held and then UnorderedInitialised; later changes come as UnorderedAdd and
    /// UnorderedRemove, and removing the watcher calls UnorderedClose alone. All calls come on the
    /// watchable thread.
    /// </summary>
    public interface IUnorderedWatcher<T>
    {
        void UnorderedOpen();
        void UnorderedInitialised();
        void UnorderedAdd(T aItem);
        void UnorderedRemove(T aItem);
        void UnorderedClose();
    }
}
