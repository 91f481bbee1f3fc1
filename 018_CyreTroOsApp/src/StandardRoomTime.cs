/*
 * Copies the Time service of the room's current source into Seconds and Duration watchables that
 * outlive source changes. For each non-null source, a proxy holder is opened on its device. When
 * it opens, watchers start copying the service's values and Active is set. When it closes, Active
 * is cleared and the watchers are released. Seconds and Duration are not reset here when the
 * source becomes null.
 */
using System;
using System.Reactive.Disposables;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The position in a room's track, read from the Time service of its current source's device.
    /// Active is true while that service's proxy is open.
    /// </summary>
    internal class StandardRoomTime : IStandardRoomTime
    {
        private readonly Watchable<bool> iActive;
        private readonly Watchable<uint> iSeconds;
        private readonly Watchable<uint> iDuration;
        private readonly FollowWatcher<ITopologySource> iSourceWatcher;

        public StandardRoomTime(StandardRoom aRoom)
        {
            iActive = new Watchable<bool>(aRoom.Network, "Active", false);
            iSeconds = new Watchable<uint>(aRoom.Network, "Seconds", 0);
            iDuration = new Watchable<uint>(aRoom.Network, "Duration", 0);
            iSourceWatcher = new FollowWatcher<ITopologySource>(aRoom.Source, aSource =>
            {
                if (aSource == null)
                {
                    return null;
                }
                // Shared by the open and close callbacks, so each open is paired with the release
                // of the same watchers.
                IDisposable watchers = null;
                return new ProxyHolder<IProxyTime>(aSource.Device, aTime =>
                {
                    watchers = new CompositeDisposable(
                        aTime.Seconds.CreateWatcher(v => iSeconds.Update(v)),
                        aTime.Duration.CreateWatcher(v => iDuration.Update(v)));
                    iActive.Update(true);
                }, aTime =>
                {
                    iActive.Update(false);
                    watchers.Dispose();
                });
            });
        }

        public IWatchable<bool> Active => iActive;
        public IWatchable<uint> Seconds => iSeconds;
        public IWatchable<uint> Duration => iDuration;

        public void Dispose()
        {
            iSourceWatcher.Dispose();
            iActive.Dispose();
            iSeconds.Dispose();
            iDuration.Dispose();
        }
    }
}
