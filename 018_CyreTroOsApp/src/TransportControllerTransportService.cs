/*
 * Drives a group's playback through the Transport service of the group's device, and copies that
 * service's state into the shared transport state. Subscribe opens a proxy holder whose open
 * callback adds one watcher per value and marks the state as having play mode and transport
 * control. Unsubscribe disposes the holder and then runs the base teardown. Commands go directly
 * to the proxy.
 */
using System;
using System.Reactive.Disposables;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Controls a group through its device's Transport service, which drives whichever source
    /// plays; the state follows the service's.
    /// </summary>
    internal class TransportControllerTransportService : TransportController
    {
        private readonly ITopologyGroup iGroup;
        private ProxyHolder<IProxyTransport> iTransport;
        private IDisposable iWatchers;

        public TransportControllerTransportService(ITopologyGroup aGroup, IWatchableTransportState aState, meldaTo.ILog aLog)
            : base(aState, aLog)
        {
            iGroup = aGroup;
            // Called only after iGroup is assigned, because Subscribe reads iGroup.Device.
            Subscribe();
        }

        protected override void Subscribe()
        {
            // The base subscription runs before the proxy holder is opened.
            base.Subscribe();
            iTransport = new ProxyHolder<IProxyTransport>(iGroup.Device, aTransport =>
            {
                iWatchers = new CompositeDisposable(
                    aTransport.TransportState.CreateWatcher(v => iState.TransportState.Update(v)),
                    aTransport.Repeat.CreateWatcher(v => iState.Repeat.Update(v)),
                    aTransport.Shuffle.CreateWatcher(v => iState.Shuffle.Update(v)),
                    aTransport.CanPause.CreateWatcher(v => iState.CanPause.Update(v)),
                    aTransport.CanSeek.CreateWatcher(v => iState.CanSeek.Update(v)),
                    aTransport.CanNext.CreateWatcher(v => iState.CanNext.Update(v)),
                    aTransport.CanPrev.CreateWatcher(v => iState.CanPrev.Update(v)));
                // Both flags are set only after every watcher exists.
                iState.HasPlayMode.Update(true);
                iState.HasTransportControl.Update(true);
            }, aTransport => iWatchers.Dispose());
        }

        protected override void Unsubscribe()
        {
            // Mirrors Subscribe in reverse: the holder is released and cleared, and only then does
            // the base teardown run.
            iTransport?.Dispose();
            iTransport = null;
            base.Unsubscribe();
        }

        private IProxyTransport Proxy => iTransport.Proxy;

        public override void Play() => Proxy.Play();
        public override void Pause() => Proxy.Pause();
        public override void Stop() => Proxy.Stop();
        public override void Previous() => Proxy.Previous();
        public override void Next() => Proxy.Next();
        /// <summary>
        /// Seek takes absolute seconds; SeekRelative takes a signed offset from the current
        /// position.
        /// </summary>
        public override void Seek(uint aSeconds) => Proxy.SeekSecondAbsolute(aSeconds);
        public override void SeekRelative(int aSeconds) => Proxy.SeekSecondRelative(aSeconds);
        public override void SetRepeat(bool aValue) => Proxy.SetRepeat(aValue);
        public override void SetShuffle(bool aValue) => Proxy.SetShuffle(aValue);
    }
}
