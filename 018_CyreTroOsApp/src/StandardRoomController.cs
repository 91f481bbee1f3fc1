/*
 * Builds a transport controller and a source controller for whatever source the room currently
 * follows, and sends playback commands to the source controller. Every pair shares one transport
 * state and one source state. Those two state objects and the Active flag last as long as this
 * object, so watchers bound to the properties below keep working while the controllers are
 * replaced. Commands do nothing while no source controller exists.
 */
using System;
using System.Reactive.Disposables;
using CyreTro.Os.App.Refresh;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Plays a room's current source through a transport controller (the group's Transport
    /// service where it has one, else one for the source's type) and a source controller, both
    /// made again when the source changes.
    /// </summary>
    internal class StandardRoomController : IStandardRoomController
    {
        /// <summary>
        /// Shared with every transport and source controller built here: the controllers write into
        /// it, and the properties below read from it.
        /// </summary>
        private readonly WatchableTransportState iState;
        private readonly WatchableSourceState iSourceState;
        private readonly Watchable<bool> iActive;
        private readonly FollowWatcher<ITopologySource> iSourceWatcher;
        private ISourceController iSource;

        public StandardRoomController(StandardRoom aRoom, meldaTo.ILog aLog)
        {
            iState = new WatchableTransportState(aRoom.Network);
            iSourceState = new WatchableSourceState(aRoom.Network);
            iActive = new Watchable<bool>(aRoom.Network, "Active", false);
            // The callback returns a disposable that undoes what it built for this source;
            // returning null means nothing was built.
            iSourceWatcher = new FollowWatcher<ITopologySource>(aRoom.Source, aSource =>
            {
                if (aSource == null)
                {
                    return null;
                }
                // Uses a controller for the whole group when the factory reports it can make one
                // for that group, and otherwise one for the source alone.
                ITransportController transport = TransportControllerFactory.CanCreateGroup(aSource.Group)
                    ? TransportControllerFactory.Create(aSource.Group, iState, aLog)
                    : TransportControllerFactory.Create(aSource, iState, aLog);
                iSource = SourceControllerFactory.Create(aRoom.Network, aSource, iSourceState, iState, transport, aLog);
                iActive.Update(true);
                // Teardown order matters: Active goes false before the controllers go, the source
                // controller is disposed before the transport it was handed, and iSource is
                // cleared so later commands become no-ops.
                return Disposable.Create(() =>
                {
                    iActive.Update(false);
                    iSource.Dispose();
                    iSource = null;
                    transport.Dispose();
                });
            });
        }

        public IWatchable<bool> Active => iActive;
        public IWatchable<bool> HasSourceControl => iState.HasTransportControl;
        public IWatchable<string> TransportState => iState.TransportState;
        public IWatchable<bool> CanPause => iState.CanPause;
        /// <summary>
        /// Stopping needs only transport control, so CanStop mirrors HasTransportControl rather
        /// than a capability of its own.
        /// </summary>
        public IWatchable<bool> CanStop => iState.HasTransportControl;
        public IWatchable<bool> CanSeek => iState.CanSeek;
        public IWatchable<bool> CanNext => iState.CanNext;
        public IWatchable<bool> CanPrev => iState.CanPrev;
        public IWatchable<bool> HasPlayMode => iState.HasPlayMode;
        public IWatchable<bool> Repeat => iState.Repeat;
        public IWatchable<bool> Shuffle => iState.Shuffle;
        public IWatchable<bool> HasInfoNext => iSourceState.HasInfoNext;
        public IWatchable<IInfoMetadata> InfoNext => iSourceState.InfoNext;

        /// <summary>
        /// The null-conditional call makes each command do nothing while no source controller is
        /// set.
        /// </summary>
        public void Play() => iSource?.Play();
        public void Pause() => iSource?.Pause();
        public void Stop() => iSource?.Stop();
        public void Previous() => iSource?.Previous();
        public void Next() => iSource?.Next();
        public void Seek(uint aSeconds) => iSource?.Seek(aSeconds);
        public void SetRepeat(bool aValue) => iSource?.SetRepeat(aValue);
        public void SetShuffle(bool aValue) => iSource?.SetShuffle(aValue);

        public void Dispose()
        {
            // Stops following the source before disposing the watchables that its controllers
            // write to.
            iSourceWatcher.Dispose();
            iActive.Dispose();
            iState.Dispose();
            iSourceState.Dispose();
        }
    }
}
