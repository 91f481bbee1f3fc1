using System;

namespace CyreTro.Tcp
{
    /// <summary>
    /// A listening TCP server. Suspend closes the listener and all sessions; Resume listens again,
    /// possibly on another port.
    /// </summary>
    public interface ITcpServer : IDisposable
    {
        uint Port { get; }
        string Address { get; }
        void Suspend();
        void Resume();
    }
}
