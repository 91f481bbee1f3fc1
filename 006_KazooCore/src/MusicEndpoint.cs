/*
 * Wraps a media endpoint proxy with an enabled flag: the parameterless constructor gives a
 * disabled value with no endpoint, the other an enabled value holding the given proxy.
 */
using CyreTro.Os.App;

namespace Kazoo.Core
{
    class MusicEndpoint : IMusicEndpoint
    {
        public MusicEndpoint()
        {
            iEnabled = false;
            iEndpoint = null;
        }
        public MusicEndpoint(IProxyMediaEndpoint aEndpoint)
        {
            iEnabled = true;
            iEndpoint = aEndpoint;
        }

        public bool Enabled
        {
            get { return iEnabled; }
        }

        public IProxyMediaEndpoint Endpoint
        {
            get { return iEndpoint; }
        }

        private bool iEnabled;
        private IProxyMediaEndpoint iEndpoint;
    }
}
