using System;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Tells of changes in folders (the host implements it, or hands in none).
    /// </summary>
    public interface IFolderWatcherManager
    {
        /// <summary>
        /// Calls aChanged with the folder's path whenever something in it changes, until the
        /// returned watcher is disposed.
        /// </summary>
        IDisposable RegisterFolderWatcher(string aPath, bool aIncludeSubfolders, Action<string> aChanged);
    }
}
