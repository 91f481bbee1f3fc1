using CyreTro.Os.App;

namespace CyreTro.Tcp
{
    /// <summary>
    /// Creates a TCP server, listening at once, whose connections go to aSessionHandler.
    /// </summary>
    public interface ITcpServerFactory
    {
        ITcpServer Create(IPAddressPortable aAddress, uint aPort, uint aMaxConnections, ITcpSessionHandler aSessionHandler);
    }
}
