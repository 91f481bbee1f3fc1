/*
 * Combines a session's own counters (opens, closes, received bytes) with a send queue's
 * diagnostics into one ITcpSessionDiagnostics view. The session values are fixed at construction.
 * The send-queue properties forward each read to the stored ISendQueueDiagnostics, so they show
 * whatever that object reports; for SendQueueDiagnostics that is itself a fixed snapshot.
 */
namespace CyreTro.Tcp
{
    public class TcpSessionDiagnostics : ITcpSessionDiagnostics
    {
        private readonly int iOpenCount;
        private readonly int iCloseCount;
        private readonly int iReceiveBytes;
        /// <summary>
        /// Source of every send-related property below; each getter reads from it, so it must not
        /// be null.
        /// </summary>
        private readonly ISendQueueDiagnostics iSendQueue;

        public TcpSessionDiagnostics(int aOpenCount, int aCloseCount, int aReceiveBytes, ISendQueueDiagnostics aSendQueue)
        {
            iOpenCount = aOpenCount;
            iCloseCount = aCloseCount;
            iReceiveBytes = aReceiveBytes;
            iSendQueue = aSendQueue;
        }

        public int OpenCount
        {
            get
            {
                return iOpenCount;
            }
        }

        public int CloseCount
        {
            get
            {
                return iCloseCount;
            }
        }

        public int ReceiveBytes
        {
            get
            {
                return iReceiveBytes;
            }
        }

        /// <summary>
        /// From here on, each property passes straight through to the send queue's value of the
        /// same name.
        /// </summary>
        public int FlushCount
        {
            get
            {
                return iSendQueue.FlushCount;
            }
        }

        public int FlushedCount
        {
            get
            {
                return iSendQueue.FlushedCount;
            }
        }

        public int FullCount
        {
            get
            {
                return iSendQueue.FullCount;
            }
        }

        public int ClearCount
        {
            get
            {
                return iSendQueue.ClearCount;
            }
        }

        public int QueuedBytes
        {
            get
            {
                return iSendQueue.QueuedBytes;
            }
        }

        public int ClearedBytes
        {
            get
            {
                return iSendQueue.ClearedBytes;
            }
        }

        public int SentBytes
        {
            get
            {
                return iSendQueue.SentBytes;
            }
        }

        public int CurrentBytes
        {
            get
            {
                return iSendQueue.CurrentBytes;
            }
        }
    }
}
