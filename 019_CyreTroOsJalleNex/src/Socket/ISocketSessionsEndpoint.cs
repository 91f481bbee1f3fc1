using System;
using System.Threading;
using System.Threading.Tasks;

namespace CyreTro.Os.JalleNex.Socket
{
    /// <summary>
    /// The cloud's socket sessions: Connect creates one, Renew keeps it alive.
    /// </summary>
    public interface ISocketSessionsEndpoint
    {
        Task<SocketSessionsConnectResponse> Connect(Uri endpoint, string bearerToken, CancellationToken cancellationToken);
        Task<SocketSessionsRenewResponse> Renew(Uri endpoint, string bearerToken, CancellationToken cancellationToken);
    }
}
