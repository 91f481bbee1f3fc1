namespace CyreTro.Os.App
{
    /// <summary>
    /// A watchable value that callers may also set.
    /// </summary>
    public interface IWatchableSetting<T> : IWatchable<T>
    {
        /// <summary>
        /// Returns true when the value changed.
        /// </summary>
        bool Set(T aValue);
    }
}
