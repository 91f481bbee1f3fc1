/*
 * Empty target type for deserializing a successful renew reply.
 */
namespace CyreTro.Os.JalleNex.Socket
{
    public sealed class SocketSessionsRenewResponse
    {
        
    }
}
