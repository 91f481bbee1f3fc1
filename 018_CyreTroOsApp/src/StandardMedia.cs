using System;
using System.Linq;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The media servers of the network, ordered by name, and the one chosen for music (by
    /// SetLocal). No device lists a media server yet (the injectors find them but hold no
    /// ContentDirectory service), so the list stays empty and the music endpoint disabled.
    /// </summary>
    public class StandardMedia : IStandardMedia, IDisposable
    {
        private readonly ITopologyNetwork iNetwork;
        private readonly WatchableOrdered<IProxyMediaEndpoint> iMusicEndpoints;
        private readonly Watchable<IMusicEndpoint> iMusicEndpoint;
        private string iLocalId;

        public StandardMedia(ITopologyNetwork aNetwork, meldaTo.ILog aLog)
        {
            iNetwork = aNetwork;
            iMusicEndpoints = new WatchableOrdered<IProxyMediaEndpoint>(aNetwork);
            iMusicEndpoint = new Watchable<IMusicEndpoint>(aNetwork, "MusicEndpoint", new Kazoo.Core.MusicEndpoint());
        }

        public IWatchableOrdered<IProxyMediaEndpoint> MusicEndpoints => iMusicEndpoints;
        public IWatchable<IMusicEndpoint> MusicEndpoint => iMusicEndpoint;

        public void SetLocal(string aId)
        {
            iNetwork.Execute(() =>
            {
                iLocalId = aId;
                Update();
            });
        }

        private void Update()
        {
            iNetwork.Assert();
            IProxyMediaEndpoint endpoint = iMusicEndpoints.Values.FirstOrDefault(e => e.Id == iLocalId);
            if (endpoint != iMusicEndpoint.Value.Endpoint)
            {
                iMusicEndpoint.Update(endpoint == null ? new Kazoo.Core.MusicEndpoint() : new Kazoo.Core.MusicEndpoint(endpoint));
            }
        }

        public void Dispose()
        {
            iNetwork.Execute(() =>
            {
                iMusicEndpoints.Dispose();
                iMusicEndpoint.Dispose();
            });
        }
    }
}
