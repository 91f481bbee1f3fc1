/*
 * A topology layer that turns each device with a media endpoint service into a proxy and keeps the
 * proxies in a watchable list sorted by name, ignoring case. MusicEndpoint holds a music endpoint
 * over the proxy whose Id matches the id given to SetLocal, or an empty one when none matches.
 * Update picks it again after every add, every remove and every SetLocal, always on the network
 * thread.
 */
using System;
using System.Linq;
using System.Threading;
using CyreTro.Os;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The media servers of the network (the devices with a media endpoint service), ordered by
    /// name, and the one chosen for music (by SetLocal).
    /// </summary>
    public class StandardMedia : TopologyLayer<IDevice, IProxyMediaEndpoint>, IStandardMedia
    {
        private readonly ITopologyNetwork iNetwork;
        private readonly WatchableOrdered<IProxyMediaEndpoint> iMusicEndpoints;
        private readonly Watchable<IMusicEndpoint> iMusicEndpoint;
        private string iLocalId;

        public StandardMedia(ITopologyNetwork aNetwork, meldaTo.ILog aLog)
            : base(aNetwork, () => aNetwork.Create<ProxyMediaEndpoint>(), aLog)
        {
            iNetwork = aNetwork;
            iMusicEndpoints = new WatchableOrdered<IProxyMediaEndpoint>(aNetwork);
            // Starts empty until SetLocal names an endpoint that is in the list.
            iMusicEndpoint = new Watchable<IMusicEndpoint>(aNetwork, "MusicEndpoint", new Kazoo.Core.MusicEndpoint());
        }

        public IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints => iMusicEndpoints;
        public IWatchable<IMusicEndpoint> MusicEndpoint => iMusicEndpoint;

        /// <summary>
        /// Scheduled, so that a caller changing its registrations sees the change after it is done.
        /// </summary>
        public void SetLocal(string aId)
        {
            iNetwork.Schedule(() =>
            {
                iLocalId = aId;
                Update();
            });
        }

        protected override void Create(IDevice aItem, Action<IProxyMediaEndpoint> aMade, CancellationToken aCancel)
        {
            aItem.Create<ProxyMediaEndpoint>(e =>
            {
                // The base layer gets the proxy before it is added to the sorted list.
                aMade(e);
                // The index counts the endpoints whose name compares at or before the new one in
                // current-culture, case-insensitive order, so equal names keep arrival order.
                iMusicEndpoints.Add(e, (uint)iMusicEndpoints.Values.Count(m => string.Compare(m.Name, e.Name, StringComparison.CurrentCultureIgnoreCase) <= 0));
                Update();
            }, aCancel);
        }

        protected override void Destroy(IProxyMediaEndpoint aItem)
        {
            // Removed before Update, so if this was the local endpoint MusicEndpoint falls back to
            // an empty one; the base layer releases the proxy last.
            iMusicEndpoints.Remove(aItem);
            Update();
            base.Destroy(aItem);
        }

        private void Update()
        {
            iNetwork.Assert();
            IProxyMediaEndpoint endpoint = iMusicEndpoints.Values.FirstOrDefault(e => e.Id == iLocalId);
            // Compares proxy objects, so an Update that finds the same endpoint does not publish a
            // new value.
            if (endpoint != iMusicEndpoint.Value.Endpoint)
            {
                iMusicEndpoint.Update(endpoint == null ? new Kazoo.Core.MusicEndpoint() : new Kazoo.Core.MusicEndpoint(endpoint));
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            iNetwork.Execute(() =>
            {
                iMusicEndpoints.Dispose();
                iMusicEndpoint.Dispose();
            });
        }
    }
}
