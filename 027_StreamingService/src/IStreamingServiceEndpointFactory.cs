using System.Threading;
using System.Threading.Tasks;

using CyreTro.Os.App;

namespace StreamingService
{
    /// <summary>
    /// Builds the media endpoint of a signed-in service.
    /// </summary>
    public interface IStreamingServiceEndpointFactory
    {
        Task<IProxyMediaEndpoint> CreateEndpoint(CancellationToken cancellationToken);
    }
}
