/*
 * Maps the transport commands and state of a device's current source onto a shared watchable
 * transport state. The factory chooses a controller from the source's type string, or from a group
 * that has transport; unknown types get a controller whose commands all throw. A source controller
 * starts Subscribe from its constructor. Subscribe creates the device's service proxies
 * asynchronously under a cancellation token, watches their properties and pushes capability flags
 * into the state. Dispose runs Unsubscribe, which cancels pending creation, resets every flag to
 * off with "Stopped", then releases watchers and proxies. Commands either forward to the proxy or
 * throw NotSupportedException.
 */
using System;
using System.Threading;

using CyreTro.Os;
using CyreTro.Os.App;

namespace CyreTro.Os.App
{
    internal abstract class TransportController : ITransportController
    {
        /// <summary>
        /// Set by Dispose; the proxy creation callbacks assert it is still false, and Dispose
        /// asserts it to catch a second call.
        /// </summary>
        protected bool iDisposed;
        protected readonly IWatchableTransportState iState;
        protected readonly meldaTo.ILog iLog;
        /// <summary>
        /// Created by Subscribe and cancelled and cleared by Unsubscribe; its token is passed to
        /// each Device.Create so that proxy creation still pending at teardown is cancelled.
        /// </summary>
        protected CancellationTokenSource cancellationTokenSource;

        public TransportController(IWatchableTransportState aState, meldaTo.ILog aLog)
        {
            iState = aState;
            iLog = aLog;
        }

        public virtual void Dispose()
        {
            Do.Assert(!iDisposed);
            // Unsubscribe runs before the flag is set, so overrides still see the controller as
            // live while they release their proxies.
            Unsubscribe();
            iDisposed = true;
        }

        protected virtual void Subscribe()
        {
            // Subscribe must not run twice without an Unsubscribe between the two calls.
            Do.Assert(cancellationTokenSource == null);
            cancellationTokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Turns every capability flag off and shows the transport as "Stopped", so the shared
        /// state no longer advertises the source being torn down.
        /// </summary>
        private void CloseState()
        {
            iState.Repeat.Update(false);
            iState.Shuffle.Update(false);
            iState.CanPause.Update(false);
            iState.CanSeek.Update(false);
            iState.CanNext.Update(false);
            iState.CanPrev.Update(false);
            iState.HasPlayMode.Update(false);
            iState.HasTransportControl.Update(false);
            iState.TransportState.Update("Stopped");
        }

        protected virtual void Unsubscribe()
        {
            // Null-conditional because a controller that never subscribed, such as the empty one,
            // has no source here.
            cancellationTokenSource?.Cancel();
            cancellationTokenSource?.Dispose();
            cancellationTokenSource = null;
            CloseState();
        }
        public abstract void Play();

        public abstract void Pause();

        public abstract void Stop();

        public abstract void Previous();

        public abstract void Next();

        public abstract void Seek(uint aSeconds);

        public abstract void SeekRelative(int aSeconds);

        public abstract void SetRepeat(bool aValue);

        public abstract void SetShuffle(bool aValue);
    }


    /// <summary>
    /// Adds a watch on the device's info details so that CanPause and CanSeek follow the current
    /// track's duration.
    /// </summary>
    internal abstract class TransportControllerSource : TransportController {
        private IProxyInfo iProxyInfo;

        protected readonly ITopologySource iSource;
        private IDisposable iInfoDetailsWatcher;

        internal TransportControllerSource(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog) : base(aState, aLog) {
            iSource = aSource;
            // Subscribe is virtual, so the most derived override runs here, before the subclass
            // constructor bodies, and its proxy creation starts during this constructor.
            Subscribe();
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            iSource.Device.Create<IProxyInfo>(info =>
                {
                // The callback must not arrive after disposal or more than once, since the proxy
                // field is expected to be empty.
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyInfo == null, "iProxyInfo != null in callback");

                iProxyInfo = info;
                iInfoDetailsWatcher = iProxyInfo.Details.CreateWatcher((state) =>
                    {
                    // A duration of 0 turns pause and seek off; any other duration turns them on,
                    // except for receivers.
                    iState.CanPause.Update(state.Duration != 0 && !(this is TransportControllerReceiver));
                    iState.CanSeek.Update(state.Duration != 0 && !(this is TransportControllerReceiver));
                    });
                }, cancellationTokenSource.Token);
        }

        /// <summary>
        /// The base runs first, so the token is cancelled and the state reset before the info proxy
        /// is released. The watcher is disposed only if the callback ran, because it was set in
        /// that same callback.
        /// </summary>
        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            if (iProxyInfo != null)
            {
                iInfoDetailsWatcher.Dispose();
                iProxyInfo.Dispose();
                iProxyInfo = null;
            }
        }
    }


    /// <summary>
    /// Used when the source type is not recognised; it never subscribes, so disposing it only
    /// resets the shared state.
    /// </summary>
    internal class TransportControllerEmpty : TransportController {
        internal TransportControllerEmpty(IWatchableTransportState aState, meldaTo.ILog aLog) : base(aState, aLog)
        {
        }

        public override void Next() {
            throw new NotSupportedException();
        }

        public override void Pause() {
            throw new NotSupportedException();
        }

        public override void Play() {
            throw new NotSupportedException();
        }

        public override void Previous() {
            throw new NotSupportedException();
        }

        public override void Seek(uint aSeconds) {
            throw new NotSupportedException();
        }

        public override void SeekRelative(int aSeconds) {
            throw new NotSupportedException();
        }

        public override void SetRepeat(bool aValue) {
            throw new NotSupportedException();
        }

        public override void SetShuffle(bool aValue) {
            throw new NotSupportedException();
        }

        public override void Stop() {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Chooses the controller from exact, case-sensitive comparisons of the source's Type string;
    /// any other value gets the empty controller.
    /// </summary>
    internal static class TransportControllerFactory {
        internal static ITransportController Create(ITopologySource aSource, IWatchableTransportState aTransportState, meldaTo.ILog aLog) {
            if (aSource.Type == "Playlist") {
                return new TransportControllerPlaylist(aSource, aTransportState, aLog);
            }
            else if (aSource.Type == "Radio") {
                return new TransportControllerRadio(aSource, aTransportState, aLog);
            }
            else if (aSource.Type == "Receiver") {
                return new TransportControllerReceiver(aSource, aTransportState, aLog);
            }
            else if (aSource.Type == "Disc") {
                return new TransportControllerDisc(aSource, aTransportState, aLog);
            }

            return new TransportControllerEmpty(aTransportState, aLog);
        }

        /// <summary>
        /// Precondition: CanCreateGroup must be true for the group, and this is asserted before the
        /// transport-service controller is built.
        /// </summary>
        internal static ITransportController Create(ITopologyGroup aGroup, IWatchableTransportState aState, meldaTo.ILog aLog) {
            Do.Assert(TransportControllerFactory.CanCreateGroup(aGroup));
            return new TransportControllerTransportService(aGroup, aState, aLog);
        }

        internal static bool CanCreateGroup(ITopologyGroup aGroup)
        {
            return aGroup.HasTransport;
        }
    }

    /// <summary>
    /// Drives a disc source through the device's Sdp proxy.
    /// </summary>
    internal class TransportControllerDisc : TransportControllerSource
    {
        private IProxySdp iProxySdp;
        private IDisposable iWatcherShuffle, iWatcherRepeat, iWatcherTransportState;

        public TransportControllerDisc(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog) : base(aSource, aState, aLog) {

        }

        protected override void Subscribe()
        {
            base.Subscribe();

            // The disc proxy is created after the info proxy request made by the base Subscribe;
            // both use the same cancellation token.
            iSource.Device.Create<IProxySdp>(sdp =>
           {
               Do.Assert(!iDisposed, "disposed in callback");
               Do.Assert(iProxySdp == null, "iProxySdp != null in callback");

               iProxySdp = sdp;
               iWatcherShuffle = iProxySdp.Shuffle.CreateWatcher((state) =>
                 {
                     iState.Shuffle.Update(state);
                 });
               iWatcherRepeat = iProxySdp.Repeat.CreateWatcher((state) =>
                  {
                      iState.Repeat.Update(state);
                  });

               iWatcherTransportState = iProxySdp.TransportState.CreateWatcher((state) =>
               {
                   iState.TransportState.Update(state);
               });
               // Disc advertises next, previous, play mode and transport control, and leaves
               // CanPause and CanSeek to the base duration watcher.
               iState.CanNext.Update(true);
               iState.CanPrev.Update(true);

               iState.HasPlayMode.Update(true);
               iState.HasTransportControl.Update(true);

           }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // Order of teardown: the token is cancelled and the state reset, then the info proxy
            // is released, then the watchers and Sdp proxy here.
            base.Unsubscribe();
            if (iProxySdp != null)
            {
                iWatcherShuffle.Dispose();
                iWatcherRepeat.Dispose();
                iWatcherTransportState.Dispose();
                iProxySdp.Dispose();
                iProxySdp = null;
            }
        }

        public override void Play()
        {
            // Depends on the proxy having arrived through the Subscribe callback, as every
            // forwarding command in these controllers does.
            iProxySdp.Play();
        }

        public override void Pause()
        {
            iProxySdp.Pause();
        }

        public override void Stop()
        {
            iProxySdp.Stop();
        }

        public override void Previous()
        {
            iProxySdp.Previous();
        }

        public override void Next()
        {
            iProxySdp.Next();
        }

        public override void Seek(uint aSeconds)
        {
            // Absolute position in seconds; SeekRelative takes a signed offset instead.
            iProxySdp.SeekSecondAbsolute(aSeconds);
        }

        public override void SeekRelative(int aSeconds)
        {
            iProxySdp.SeekSecondRelative(aSeconds);
        }

        public override void SetRepeat(bool aValue)
        {
            iProxySdp.SetRepeat(aValue);
        }

        public override void SetShuffle(bool aValue)
        {
            iProxySdp.SetShuffle(aValue);
        }
    }

    /// <summary>
    /// Drives a playlist source; it watches transport state, shuffle and repeat, and forwards every
    /// command.
    /// </summary>
    internal class TransportControllerPlaylist : TransportControllerSource
    {
        private IProxyPlaylist iProxyPlaylist;
        private IDisposable iWatcherTransportState;
        private IDisposable iWatcherShuffle;
        private IDisposable iWatcherRepeat;

        public TransportControllerPlaylist(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog) : base(aSource, aState, aLog)
        {
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            iSource.Device.Create<IProxyPlaylist>(playlist =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyPlaylist == null, "iProxyPlaylist != null in callback");

                iProxyPlaylist = playlist;
                iWatcherTransportState = iProxyPlaylist.TransportState.CreateWatcher((state) =>
                {
                    iState.TransportState.Update(state);
                });
                iWatcherShuffle = iProxyPlaylist.Shuffle.CreateWatcher((state) =>
                {
                    iState.Shuffle.Update(state);
                });
                iWatcherRepeat = iProxyPlaylist.Repeat.CreateWatcher((state) =>
                {
                    iState.Repeat.Update(state);
                });

                // Playlist advertises next, previous, play mode and transport control; pause and
                // seek come from the base duration watcher.
                iState.CanNext.Update(true);
                iState.CanPrev.Update(true);

                iState.HasPlayMode.Update(true);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // Releases the three watchers before the proxy they observe, and only if the creation
            // callback ran.
            base.Unsubscribe();
            if (iProxyPlaylist != null)
            {
                iWatcherTransportState.Dispose();
                iWatcherShuffle.Dispose();
                iWatcherRepeat.Dispose();
                iProxyPlaylist.Dispose();
                iProxyPlaylist = null;
            }
        }

        public override void Play()
        {
            iProxyPlaylist.Play();
        }

        public override void Pause()
        {
            iProxyPlaylist.Pause();
        }

        public override void Stop()
        {
            iProxyPlaylist.Stop();
        }

        public override void Previous()
        {
            iProxyPlaylist.Previous();
        }

        public override void Next()
        {
            iProxyPlaylist.Next();
        }

        public override void Seek(uint aSeconds)
        {
            iProxyPlaylist.SeekSecondAbsolute(aSeconds);
        }

        public override void SeekRelative(int aSeconds)
        {
            iProxyPlaylist.SeekSecondRelative(aSeconds);
        }

        public override void SetRepeat(bool aValue)
        {
            iProxyPlaylist.SetRepeat(aValue);
        }

        public override void SetShuffle(bool aValue)
        {
            iProxyPlaylist.SetShuffle(aValue);
        }
    }

    /// <summary>
    /// Drives a radio source: play, pause, stop and seeking are forwarded, while track stepping and
    /// play modes throw.
    /// </summary>
    internal class TransportControllerRadio : TransportControllerSource
    {
        private IProxyRadio iProxyRadio;
        private IDisposable iWatcherTransportState;

        public TransportControllerRadio(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog) : base(aSource, aState, aLog)
        {
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            iSource.Device.Create<IProxyRadio>(radio =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyRadio == null, "iProxyRadio != null in callback");

                iProxyRadio = radio;
                iWatcherTransportState = iProxyRadio.TransportState.CreateWatcher((state) =>
                {
                    iState.TransportState.Update(state);
                });

                // These flags match the commands below: Previous, Next, SetRepeat and SetShuffle
                // throw, so the state reports them as unavailable.
                iState.CanNext.Update(false);
                iState.CanPrev.Update(false);

                iState.HasPlayMode.Update(false);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // Only the transport-state watcher and the radio proxy need releasing, as no other
            // properties are watched.
            base.Unsubscribe();
            if (iProxyRadio != null)
            {
                iWatcherTransportState.Dispose();
                iProxyRadio.Dispose();
                iProxyRadio = null;
            }
        }

        public override void Play()
        {
            iProxyRadio.Play();
        }

        public override void Pause()
        {
            iProxyRadio.Pause();
        }

        public override void Stop()
        {
            iProxyRadio.Stop();
        }

        public override void Previous()
        {
            throw new NotSupportedException();
        }

        public override void Next()
        {
            throw new NotSupportedException();
        }

        public override void Seek(uint aSeconds)
        {
            iProxyRadio.SeekSecondAbsolute(aSeconds);
        }

        public override void SeekRelative(int aSeconds)
        {
            iProxyRadio.SeekSecondRelative(aSeconds);
        }

        public override void SetRepeat(bool aValue)
        {
            throw new NotSupportedException();
        }

        public override void SetShuffle(bool aValue)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Drives a receiver source: only Play and Stop are forwarded, and every other command throws.
    /// </summary>
    internal class TransportControllerReceiver : TransportControllerSource
    {
        private IProxyReceiver iProxyReceiver;
        private IDisposable IWatcherTransportState;

        public TransportControllerReceiver(ITopologySource aSource, IWatchableTransportState aState, meldaTo.ILog aLog) : base(aSource, aState, aLog)
        {
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            iSource.Device.Create<IProxyReceiver>(receiver =>
            {
                Do.Assert(!iDisposed, "disposed in callback");
                Do.Assert(iProxyReceiver == null, "iProxyReceiver != null in callback");

                iProxyReceiver = receiver;
                // Only transport state is watched, and the watcher is stored in
                // IWatcherTransportState.
                IWatcherTransportState = iProxyReceiver.TransportState.CreateWatcher((state) =>
                {
                    iState.TransportState.Update(state);
                });

                // Receivers turn off pause and seek here. The duration watcher in the base class
                // leaves them off for receivers, since the commands themselves always throw.
                iState.CanPause.Update(false);
                // Every capability except transport control is reported off, matching the commands
                // that throw below.
                iState.CanSeek.Update(false);
                iState.CanNext.Update(false);
                iState.CanPrev.Update(false);

                iState.HasPlayMode.Update(false);
                iState.HasTransportControl.Update(true);
            }, cancellationTokenSource.Token);
        }

        protected override void Unsubscribe()
        {
            // Releases the watcher and receiver proxy only if the creation callback ran.
            base.Unsubscribe();
            if (iProxyReceiver != null)
            {
                IWatcherTransportState.Dispose();
                iProxyReceiver.Dispose();
                iProxyReceiver = null;
            }
        }

        public override void Play()
        {
            // Forwarded to the receiver proxy, which must already have been created by the
            // Subscribe callback.
            iProxyReceiver.Play();
        }

        public override void Pause()
        {
            throw new NotSupportedException();
        }

        public override void Stop()
        {
            iProxyReceiver.Stop();
        }

        public override void Previous()
        {
            throw new NotSupportedException();
        }

        public override void Next()
        {
            throw new NotSupportedException();
        }

        public override void Seek(uint aSeconds)
        {
            throw new NotSupportedException();
        }

        public override void SeekRelative(int aSeconds)
        {
            throw new NotSupportedException();
        }

        public override void SetShuffle(bool aValue)
        {
            throw new NotSupportedException();
        }

        public override void SetRepeat(bool aValue)
        {
            throw new NotSupportedException();
        }
    }
}
