namespace CyreTro.Os.App
{
    /// <summary>
    /// Receives the value of an IWatchable: once with ItemOpen when it is added, with ItemUpdate on
    /// every change and once with ItemClose when it is removed. All calls come on the watchable
    /// thread.
    /// </summary>
    public interface IWatcher<T>
    {
        void ItemOpen(string aId, T aValue);
        void ItemUpdate(string aId, T aValue, T aPrevious);
        void ItemClose(string aId, T aValue);
    }
}
