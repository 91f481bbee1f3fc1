/*
 * Base class for tiles: it keeps the identifiers and type given at construction and publishes
 * title and subtitle as watchables bound to the tile's thread. The MvvmCross base supplies
 * property-change notification. Disposal follows the standard pattern, and BrowsableTile overrides
 * Dispose(bool) and chains to it.
 */
using System;
using meldaTo;
using CyreTro.Os.App;


namespace Kazoo.Core
{
    public abstract class Tile : MvvmCross.Core.ViewModels.MvxNotifyPropertyChanged, ITile
    {
        protected readonly IWatchableThread iThread;
        protected readonly ILog iLog;
        protected readonly Watchable<string> iTitle;
        protected readonly Watchable<string> iSubTitle;

        public Tile(
            IWatchableThread aThread,
            string aId,
            string aSettingsId, 
            string aTitle, 
            string aSubTitle,
            ETileType aType,
            ILog aLog)
        {
            iThread = aThread;
            iLog = aLog;
            Id = aId;
            SettingsId = aSettingsId;
            Type = aType;

            iTitle = new Watchable<string>(aThread, "Tile.Title", aTitle);
            iSubTitle = new Watchable<string>(aThread, "Tile.SubTitle", aSubTitle);
        }

        public string Id { get; private set; }

        /// <summary>
        /// Ensures the title and subtitle watchables are disposed at most once, even when Dispose
        /// is called repeatedly.
        /// </summary>
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // Only managed cleanup exists, so a call with disposing false does nothing.
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;
                    this.iTitle.Dispose();
                    this.iSubTitle.Dispose();
                }
            }
        }

        public string SettingsId { get; private set; }
        /// <summary>
        /// Unlike the identifiers, the type has a protected setter, so subclasses may change it
        /// after construction.
        /// </summary>
        public ETileType Type { get; protected set; }
        public IWatchable<string> SubTitle { get { return iSubTitle; } }
        public IWatchable<string> Title { get { return iTitle; } }
    }
}
