/*
 * Specialises the browsable tile for a media endpoint: it stores the endpoint type given at
 * construction, which cannot change afterwards, and leaves subclasses to supply the proxy endpoint
 * object through the abstract Endpoint property.
 */
using Kazoo.Core.Models;
using meldaTo;
using CyreTro.Os.App;

namespace Kazoo.Core
{
    public abstract class MediaEndpointTile : BrowsableTile, IMediaEndpointTile
    {
        public MediaEndpointTile(
            IWatchableThread aThread, 
            string aId,
            string aSettingsId, 
            string aTitle, 
            string aSubTitle,
            MediaEndpointType aMediaEndpointType,
            ETileType aTileType,
            ILog aLog)
            : base(aThread, aId, aSettingsId, aTitle, aSubTitle, aTileType, aLog)
        {
            MediaEndpointType = aMediaEndpointType;
        }

        public MediaEndpointType MediaEndpointType { get; private set; }
        public abstract IProxyMediaEndpoint Endpoint { get; }
    }
}
