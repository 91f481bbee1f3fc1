/*
 * Base for view models tied to the currently selected room. It watches the model's room and hands
 * each value to UpdateRoom in the subclass. Subclasses call UpdateSnapshot to create a reader and
 * feed it snapshots, and DisposeExistingReader to release them. Disposal stops the room watch and
 * releases the reader.
 */
using System;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    using Kazoo.Core.Models;
    using Kazoo.Core.ViewModels.Types;

    public abstract class RoomViewModel<T> : SnapshotViewModel<T, NavigationParameters>
    {
        private readonly IDisposable iWatcher;
        private ISnapshotReader<T> iSnapshotReader;
        private IDisposable iSnapshotWatcher;
        private bool disposed;

        protected RoomViewModel(IModel aModel)
            : base(aModel)
        {
            this.iWatcher = aModel.Room.CreateWatcher(this.UpdateRoom);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!disposing)
            {
                return;
            }

            if (this.disposed)
            {
                return;
            }

            this.disposed = true;
            this.iWatcher.Dispose();
            this.DisposeExistingReader();
        }

        public override bool IsRoot => true;

        protected virtual void DisposeExistingReader()
        {
            // The watcher is released before the reader it feeds.
            if (this.iSnapshotWatcher != null)
            {
                this.iSnapshotWatcher.Dispose();
                this.iSnapshotWatcher = null;
            }

            if (this.iSnapshotReader != null)
            {
                this.iSnapshotReader.Dispose();
                this.iSnapshotReader = null;
            }            
        }

        protected void UpdateSnapshot(IWatchable<IWatchableSnapshot<T>> aSnapshot)
        {
            // Both fields are overwritten without releasing earlier ones, so callers release the
            // current reader before calling again.
            this.iSnapshotReader = this.CreateReader();
            this.iSnapshotWatcher = aSnapshot.CreateWatcher(this.iSnapshotReader.UpdateSnapshot);
        }

        protected abstract void UpdateRoom(IModelRoom aModelRoom);
    }
}
