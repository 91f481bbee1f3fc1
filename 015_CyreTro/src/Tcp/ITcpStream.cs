using System;
using System.Collections.Generic;
using System.Threading;

namespace CyreTro.Tcp
{
    /// <summary>
    /// One connection as a session handler sees it. Reads complete through callbacks; a null
    /// result, or 0 bytes, means end of stream. Writes are queued and sent in order.
    /// </summary>
    public interface ITcpStream
    {
        /// <summary>
        /// Cancelled when the server is suspended or disposed.
        /// </summary>
        CancellationToken CancellationToken { get; }

        void Write(byte[] aBuffer);
        void Write(IEnumerable<byte[]> aBuffers);
        void Write(byte[] aBuffer, int aOffset, int aBytes);

        /// <summary>
        /// Blocks until everything written so far has been sent.
        /// </summary>
        void Flush();

        /// <summary>
        /// Reads lines up to the first empty line and gives them without their line endings.
        /// </summary>
        void ReadHeaders(Action<IEnumerable<string>> aCallback);

        /// <summary>
        /// Reads at most aBytes into aBuffer at aOffset and gives the count.
        /// </summary>
        void ReadAtMost(Action<int> aCallback, byte[] aBuffer, int aOffset, int aBytes);

        void Close();
    }
}
