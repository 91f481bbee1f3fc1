/*
 * Creates TcpServer instances for ITcpServerFactory, passing the address as a string together with
 * the port, connection limit and session handler.
 */
using CyreTro.Os.App;

namespace CyreTro.Tcp
{
    public class TcpServerFactory : ITcpServerFactory
    {
        public ITcpServer Create(IPAddressPortable aAddress, uint aPort, uint aMaxConnections, ITcpSessionHandler aSessionHandler)
        {
            return new TcpServer(aAddress.ToString(), aPort, aMaxConnections, aSessionHandler);
        }
    }
}
