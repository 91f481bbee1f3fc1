/*
 * Per-source transport control. SourceController forwards every transport command to the given
 * ITransportController, owns a cancellation token, and resets the HasSnapshot and HasInfoNext
 * flags of the source state on Unsubscribe. Subclasses hook Subscribe and Unsubscribe to attach
 * device proxies and publish a snapshot. SourceControllerFactory picks the subclass from the
 * source's Type string.
 */
using System;
using System.Net.Http;
using System.Threading;

using CyreTro.Os.App.Refresh;


namespace CyreTro.Os.App
{
    internal class SourceController : ISourceController
    {
        protected bool iDisposed;
        protected readonly IWatchableThread iThread;
        protected readonly ITopologySource iSource;
        protected readonly IWatchableSourceState iSourceState;
        protected readonly IWatchableTransportState iTransportState;
        private readonly ITransportController iTransportController;
        protected readonly meldaTo.ILog iLog;
        /// <summary>
        /// Created in Subscribe and cancelled in Unsubscribe; subclasses pass its token to
        /// Device.Create.
        /// </summary>
        protected CancellationTokenSource cancellationTokenSource;

        public SourceController(
            IWatchableThread aThread,
            ITopologySource aSource, 
            IWatchableSourceState aSourceState,
            IWatchableTransportState aTransportState,
            ITransportController aTransportController,
            meldaTo.ILog aLog)
        {
            iThread = aThread;
            iSource = aSource;
            iSourceState = aSourceState;
            iTransportState = aTransportState;
            iTransportController = aTransportController;
            iLog = aLog;
            // Subscribe is virtual and called from the base constructor, so a subclass override
            // runs before that subclass's constructor body; the subclass constructors here have
            // empty bodies.
            Subscribe();
        }

        protected virtual void Subscribe()
        {
            // A second Subscribe without an Unsubscribe in between trips this assert.
            Do.Assert(cancellationTokenSource == null);
            cancellationTokenSource = new CancellationTokenSource();
        }

        protected virtual void Unsubscribe()
        {
            // The null-conditional calls let a repeated Unsubscribe pass over the token, while
            // CloseState still runs each time.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            CloseState();
        }

        /// <summary>
        /// Resets both flags so watchers stop treating the source as having a snapshot or
        /// next-track info.
        /// </summary>
        private void CloseState()
        {
            iSourceState.HasSnapshot.Update(false);
            iSourceState.HasInfoNext.Update(false);
        }

        public virtual void Dispose()
        {
             // Dispose is single-use; the assert fires on a second call.
             Do.Assert(!iDisposed);
             Unsubscribe();
             iDisposed = true;
        }

        public virtual IWatchable<IWatchableSnapshot<IMediaPreset>> Snapshot
        {
            // Only the Playlist, Radio and Disc subclasses supply a snapshot; other source types
            // throw here.
            get { throw new NotSupportedException(); }
        }

        public virtual void Play()
        {
            iTransportController.Play();
        }

        public virtual void Pause()
        {
            iTransportController.Pause();
        }

        public virtual void Stop()
        {
            iTransportController.Stop();
        }

        public virtual void Previous()
        {
            iTransportController.Previous();
        }

        public virtual void Next()
        {
            iTransportController.Next();
        }

        public virtual void Seek(uint aSeconds)
        {
            iTransportController.Seek(aSeconds);
        }

        public virtual void SeekRelative(int aSeconds)
        {
            iTransportController.SeekRelative(aSeconds);
        }

        public virtual void SetRepeat(bool aValue)
        {
            iTransportController.SetRepeat(aValue);
        }

        public virtual void SetShuffle(bool aValue)
        {
            iTransportController.SetShuffle(aValue);
        }
    }

    internal static class SourceControllerFactory
    {
        public static ISourceController Create(IWatchableThread aThread, ITopologySource aSource, IWatchableSourceState aSourceState, IWatchableTransportState aTransportState, ITransportController aTransportController, meldaTo.ILog aLog)
        {
            // Matching is exact and case-sensitive on the Type string; any other type gets the
            // base controller, with transport commands but no snapshot.
            if (aSource.Type == "Playlist")
            {
                return new SourceControllerPlaylist(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
            }
            if (aSource.Type == "Radio")
            {
                return new SourceControllerRadio(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
            }
            if (aSource.Type == "Disc")
            {
                return new SourceControllerDisc(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
            }
            return new SourceController(aThread, aSource, aSourceState, aTransportState, aTransportController, aLog);
        }
    }
}
