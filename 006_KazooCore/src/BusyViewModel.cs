/*
 * Mirrors the busy state of whichever tile is currently selected so that a view can display it. A
 * watcher on the selected tile replaces the watcher on the busy state each time the selection
 * changes. With no tile selected, the state falls back to Loading. It is a root navigation target.
 */
using System;

using CyreTro.Os.App;

using Kazoo.Core.Models;
using StreamingService;
using Kazoo.Core.ViewModels.Types;

namespace Kazoo.Core
{
    public class BusyViewModel
        : NavigableViewModel<NavigationParameters>
        , IDisposable
    {
        private readonly IDisposable iWatcherSelectedTile;
        /// <summary>
        /// Replaced on every selection change and null while no tile is selected.
        /// </summary>
        private IDisposable iWatcherBusyState;
        private EBusyState iBusyState;
        private bool disposed;

        public BusyViewModel(IModel aModel) : base(aModel)
        {
            this.iWatcherSelectedTile = aModel.Tiles.SelectedTile.CreateWatcher(tile =>
            {
                // The previous tile's watcher is released first, so only the newly selected tile
                // can update BusyState.
                this.DisposeBusyStateWatcher();
                if (tile.HasValue)
                {
                    iWatcherBusyState = tile.Value.BusyState.CreateWatcher(state => 
                    {
                        this.BusyState = state;
                    });
                }
                else
                {
                    this.BusyState = EBusyState.Loading;
                }
            });
        }

        public EBusyState BusyState
        {
            get
            {
                return this.iBusyState;
            }
            private set
            {
                this.iBusyState = value;
                // Raises the change on every assignment, even when the value is unchanged.
                this.RaisePropertyChanged(() => this.BusyState);
            }
        }

        private void DisposeBusyStateWatcher()
        {
            if (this.iWatcherBusyState != null)
            {
                this.iWatcherBusyState.Dispose();
                this.iWatcherBusyState = null;
            }
        }

        #region NavigableViewModel
        public override bool IsRoot
        {
            get { return true; }
        }
        #endregion NavigableViewModel

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the busy-state watcher before the selection watcher, and does this only once,
        /// on explicit disposal.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (!disposed)
                {
                    disposed = true;

                    DisposeBusyStateWatcher();
                    this.iWatcherSelectedTile.Dispose();
                }
            }
        }
        #endregion IDisposable
    }
}
