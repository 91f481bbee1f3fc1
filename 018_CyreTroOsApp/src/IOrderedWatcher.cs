namespace CyreTro.Os.App
{
    /// <summary>
    /// Follows an IWatchableOrdered. Adding the watcher calls OrderedOpen, OrderedAdd for each item
    /// held with its index, in order, and then OrderedInitialised; later changes come as
    /// OrderedAdd (the index the item now has), OrderedMove (its index before and after) and
    /// OrderedRemove (the index it had), and removing the watcher calls OrderedClose alone. All
    /// calls come on the watchable thread.
    /// </summary>
    public interface IOrderedWatcher<T>
    {
        void OrderedOpen();
        void OrderedInitialised();
        void OrderedAdd(T aItem, uint aIndex);
        void OrderedMove(T aItem, uint aFrom, uint aTo);
        void OrderedRemove(T aItem, uint aIndex);
        void OrderedClose();
    }
}
