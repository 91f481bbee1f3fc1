using System;

namespace CyreTro.Tcp
{
    /// <summary>
    /// Serves the connections a TcpServer accepts. The handler calls aCallback once it is done with
    /// the stream; the session is then flushed, closed and reused.
    /// </summary>
    public interface ITcpSessionHandler
    {
        void Process(ITcpStream aStream, Action aCallback);
    }
}
