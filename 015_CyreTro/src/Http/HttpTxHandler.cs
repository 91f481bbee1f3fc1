/*
 * Writes one HTTP response onto a TCP stream. The status line and headers are built lazily, on the
 * first body write or on Close. Body bytes arrive through the stream adapter and pass into
 * StreamWrite. A handler may be chained to the handler of the previous response on the same
 * stream, and until that one signals completion through Join, all output is copied into a queue
 * instead of being written. PreviousComplete drains the queue and marks the handler ready, and
 * Close marks it closed; only when both hold are the callbacks registered by the next handler run,
 * which releases that handler in turn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using CyreTro.Tcp;

namespace CyreTro.Http
{
    public class HttpTxHandler : IHttpTxHandler, IHttpTxStream
    {

        #region ReasonPhrases

        /// <summary>
        /// Maps status codes to reason phrases; GetReasonPhrase consults it before falling back to
        /// a generic phrase for the status class.
        /// </summary>
        private readonly IDictionary<int, string> iReasonPhrases;

        #endregion // ReasonPhrases

        #region Response

        private readonly ITcpStream iStream;
        private readonly IHttpRx iRequest;
        /// <summary>
        /// Stream handed to the application as the response body; it routes writes, flushes and
        /// closes back through this handler's IHttpTxStream members.
        /// </summary>
        private readonly Stream iAdapter;
        /// <summary>
        /// The status line parts are read only when the headers are written, so changes made after
        /// that point never reach the output.
        /// </summary>
        private int iStatusCode;
        private string iReasonPhrase;
        private string iProtocol;
        private readonly Dictionary<string, string[]> iHeaders;
        /// <summary>
        /// Set once the header block has been produced, so later writes and Close add only body
        /// bytes.
        /// </summary>
        private bool iHeadersWritten;
        /// <summary>
        /// Guards the ready, closed, queue and callback state, which the application's writer,
        /// Close and the previous handler's completion callback all share.
        /// </summary>
        private readonly object iLock;
        /// <summary>
        /// Byte arrays held back while the previous response is still in progress; PreviousComplete
        /// writes them in arrival order.
        /// </summary>
        private readonly Queue<byte[]> iSendQueue;
        /// <summary>
        /// Completion callbacks registered through Join by the next handler on the connection.
        /// </summary>
        private readonly List<Action> iCallbacks;
        /// <summary>
        /// True once no earlier response blocks this one, either from construction or after
        /// PreviousComplete.
        /// </summary>
        private bool iReady;
        private bool iClosed;

        #endregion Response

        #region Construction

        internal HttpTxHandler(
            IDictionary<int, string> aReasonPhrases,
            IHttpRx aRequest,
            ITcpStream aStream,
            IHttpTxHandler aPrevious)
        {
            iReasonPhrases = aReasonPhrases;
            iRequest = aRequest;
            iStream = aStream;
            iAdapter = new HttpTxStreamAdapter(this);
            // Responses default to 200, with the table's phrase or "Successful" when the table has
            // no entry.
            iStatusCode = 200;
            iReasonPhrase = GetReasonPhrase(200);
            // The response protocol echoes the request's protocol string unless the application
            // replaces it.
            iProtocol = aRequest.Protocol;
            iHeaders = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);
            iHeadersWritten = false;
            iLock = new object();
            iSendQueue = new Queue<byte[]>();
            iCallbacks = new List<Action>();
            // With a predecessor, output is held until it reports completion. If the predecessor
            // is already closed and ready, its Join calls PreviousComplete at once, still inside
            // this constructor.
            if (aPrevious != null)
            {
                iReady = false;
                aPrevious.Join(PreviousComplete);
            }
            else
            {
                iReady = true;
            }
            iClosed = false;
        }

        /// <summary>
        /// Runs when the previous response has finished. It flushes everything queued so far in one
        /// Write and ignores write errors. If Close already ran while blocked, it then fires the
        /// next handler's callbacks, because Close skipped them while not ready. iReady is set last
        /// and under the lock, so no write can slip in ahead of the queued bytes.
        /// </summary>
        private void PreviousComplete()
        {
            lock (iLock)
            {
                if (iSendQueue.Count > 0)
                {
                    try
                    {
                        iStream.Write(iSendQueue);
                    }
                    catch
                    {
                        // No Action Taken
                    }
                }
                if (iClosed)
                {
                    foreach (Action callback in iCallbacks)
                    {
                        callback();
                    }
                }
                iReady = true;
            }
        }

        #endregion Construction

        #region Implementation

        /// <summary>
        /// Prefers the configured phrase; otherwise it picks one by status class, using integer
        /// division by 100 and checking from the highest class down. For example, 503 gives 5 and
        /// "Server Error", 750 gives 7 and also "Server Error", and 99 gives 0 and "Error".
        /// </summary>
        private string GetReasonPhrase(int aStatusCode)
        {
            string reasonPhrase;

            if (iReasonPhrases.TryGetValue(aStatusCode, out reasonPhrase))
            {
                // Status code has a defined reason phrase.
                return reasonPhrase;
            }
            else if (5 <= aStatusCode / 100)
            {
                return "Server Error";
            }
            else if (4 <= aStatusCode / 100)
            {
                return "Client Error";
            }
            else if (3 <= aStatusCode / 100)
            {
                return "Redirection";
            }
            else if (2 <= aStatusCode / 100)
            {
                return "Successful";
            }
            else if (1 <= aStatusCode / 100)
            {
                return "Information";
            }
            else
            {
                return "Error";
            }
        }

        /// <summary>
        /// Produces the header block at most once. A missing Content-Length is filled with "0", and
        /// because the header dictionary ignores case, an application entry such as
        /// "content-length" counts as present. Each header value gets its own line, lines end with
        /// CRLF, and a blank line closes the block.
        /// </summary>
        private void WriteHeaders()
        {
            if (!iHeadersWritten)
            {
                iHeadersWritten = true;

                if (!iHeaders.ContainsKey("Content-Length"))
                {
                    iHeaders.Add("Content-Length", new string[] { "0" });
                }
                using (MemoryStream stream = new MemoryStream())
                {
                    byte[] headerBytes;

                    // Disposing the writer flushes it and also closes the MemoryStream; ToArray
                    // still returns the contents of a closed MemoryStream.
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        writer.NewLine = "\r\n";
                        writer.WriteLine("{0} {1} {2}", iProtocol, iStatusCode, iReasonPhrase);
                        foreach (var pair in iHeaders)
                        {
                            foreach (var value in pair.Value)
                            {
                                writer.WriteLine("{0}: {1}", pair.Key, value);
                            }
                        }
                        writer.WriteLine();
                    }
                    headerBytes = stream.ToArray();
                    // The bytes go straight to the TCP stream when ready; otherwise they are
                    // queued so they follow the previous response.
                    lock (iLock)
                    {
                        if (iReady)
                        {
                            iStream.Write(headerBytes);
                        }
                        else
                        {
                            iSendQueue.Enqueue(headerBytes);
                        }
                    }
                }
            }
        }

        #endregion Implementation

        #region IHttpTxStream Members

        public void StreamClose()
        {
            Close();
        }

        public void StreamFlush()
        {
            iStream.Flush();
        }

        /// <summary>
        /// Entry point for body bytes from the adapter. WriteHeaders runs first, so the first body
        /// write of any response triggers the header block.
        /// </summary>
        public void StreamWrite(byte[] aBuffer, int aOffset, int aBytes)
        {
            WriteHeaders();
            lock (iLock)
            {
                if (iReady)
                {
                    iStream.Write(aBuffer, aOffset, aBytes);
                }
                else
                {
                    // The segment is copied before queuing because the caller may reuse its buffer
                    // once this returns.
                    byte[] ba = new byte[aBytes];
                    Array.Copy(aBuffer, aOffset, ba, 0, aBytes);
                    iSendQueue.Enqueue(ba);
                }
            }
        }

        #endregion IHttpTxStream Members

        #region IHttpTxHandler Members

        public int StatusCode
        {
            get
            {
                return iStatusCode;
            }
            set
            {
                // Setting the code also replaces the reason phrase, so ReasonPhrase must be set
                // afterwards to override it.
                iStatusCode = value;
                iReasonPhrase = GetReasonPhrase(value);
            }
        }
        public string ReasonPhrase
        {
            get
            {
                return iReasonPhrase;
            }
            set
            {
                iReasonPhrase = value;
            }
        }
        public string Protocol
        {
            get
            {
                return iProtocol;
            }
            set
            {
                iProtocol = value;
            }
        }
        /// <summary>
        /// Returned live, so the application edits the same case-insensitive dictionary that
        /// WriteHeaders later reads.
        /// </summary>
        public IDictionary<string, string[]> Headers
        {
            get
            {
                return iHeaders;
            }
        }
        public Stream Stream
        {
            get
            {
                return iAdapter;
            }
        }

        /// <summary>
        /// Registers work to run once this response is closed and all earlier responses have
        /// finished. If both already hold, the callback runs at once on the caller's thread, inside
        /// this handler's lock.
        /// </summary>
        public void Join(Action aCallback)
        {
            lock (iLock)
            {
                if (iClosed && iReady)
                {
                    aCallback();
                }
                else
                {
                    iCallbacks.Add(aCallback);
                }
            }
        }

        /// <summary>
        /// A second call returns at the first check. Headers are written with errors swallowed, so
        /// a response with no body still sends its status line and Content-Length 0. If the
        /// previous response still blocks this one, the callbacks wait for PreviousComplete;
        /// otherwise they run here.
        /// </summary>
        public void Close()
        {
            lock (iLock)
            {
                if (iClosed)
                {
                    // Do nothing.  Close has already been called.
                    return;
                }

            }

            try
            {
                WriteHeaders();
            }
            catch
            {
            }
            lock (iLock)
            {
                iClosed = true;
                if (iReady)
                {
                    foreach (Action callback in iCallbacks)
                    {
                        callback();
                    }
                }
            }
        }

        #endregion IHttpTxHandler Members
    }
}
