/*
 * Copies the Info service of the room's current source into room-level watchables for channel,
 * metadata, metatext and details. On every source change the channel is set directly from the
 * source, and then a proxy holder is opened on the source's device. While that proxy is open,
 * watchers copy each Info value into the matching watchable. The watchables belong to this object,
 * so callers can hold them across source changes.
 */
using System;
using System.Reactive.Disposables;

namespace CyreTro.Os.App
{
    /// <summary>
    /// What a room plays, read from the Info service of its current source's device. Active is
    /// true while that service's proxy is open.
    /// </summary>
    internal class StandardRoomInfo : IStandardRoomInfo
    {
        private readonly Watchable<bool> iActive;
        private readonly Watchable<IInfoChannel> iChannel;
        private readonly Watchable<IInfoMetadata> iMetadata;
        private readonly Watchable<IInfoMetatext> iMetatext;
        private readonly Watchable<IInfoDetails> iDetails;
        private readonly FollowWatcher<ITopologySource> iSourceWatcher;

        public StandardRoomInfo(StandardRoom aRoom)
        {
            iActive = new Watchable<bool>(aRoom.Network, "Active", false);
            iChannel = new Watchable<IInfoChannel>(aRoom.Network, "Channel", null);
            iMetadata = new Watchable<IInfoMetadata>(aRoom.Network, "Metadata", null);
            iMetatext = new Watchable<IInfoMetatext>(aRoom.Network, "Metatext", null);
            iDetails = new Watchable<IInfoDetails>(aRoom.Network, "Details", null);
            iSourceWatcher = new FollowWatcher<ITopologySource>(aRoom.Source, aSource =>
            {
                // Channel is updated before the null check, so it becomes null when the room has
                // no source; metadata, metatext and details are not touched on that path.
                iChannel.Update(aSource);
                if (aSource == null)
                {
                    return null;
                }
                // Captured by both callbacks, so the close callback disposes exactly the watchers
                // that the open callback made.
                IDisposable watchers = null;
                return new ProxyHolder<IProxyInfo>(aSource.Device, aInfo =>
                {
                    watchers = new CompositeDisposable(
                        aInfo.Metadata.CreateWatcher(v => iMetadata.Update(v)),
                        aInfo.Metatext.CreateWatcher(v => iMetatext.Update(v)),
                        aInfo.Details.CreateWatcher(v => iDetails.Update(v)));
                    // Active turns true only after all three watchers are in place.
                    iActive.Update(true);
                }, aInfo =>
                {
                    // Active turns false before the watchers are released, so nothing reads it as
                    // true while values stop flowing.
                    iActive.Update(false);
                    watchers.Dispose();
                });
            });
        }

        public IWatchable<bool> Active => iActive;
        public IWatchable<IInfoChannel> Channel => iChannel;
        public IWatchable<IInfoMetadata> Metadata => iMetadata;
        public IWatchable<IInfoMetatext> Metatext => iMetatext;
        public IWatchable<IInfoDetails> Details => iDetails;

        public void Dispose()
        {
            iSourceWatcher.Dispose();
            iActive.Dispose();
            iChannel.Dispose();
            iMetadata.Dispose();
            iMetatext.Dispose();
            iDetails.Dispose();
        }
    }
}
