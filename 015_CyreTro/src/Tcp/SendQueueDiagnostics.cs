/*
 * Fixed snapshot of a SendQueue's counters, as built by SendQueue.GetDiagnostics and exposed
 * through ISendQueueDiagnostics.
 */
namespace CyreTro.Tcp
{
    public class SendQueueDiagnostics : ISendQueueDiagnostics
    {
        /// <summary>
        /// Number of Flush calls, whether or not their callback ran at once.
        /// </summary>
        private readonly int iFlushCount;
        /// <summary>
        /// Times a flush callback was run, either at once by Flush or later by Read or Clear.
        /// </summary>
        private readonly int iFlushedCount;
        /// <summary>
        /// Writes that had to wait for room at least once before queuing.
        /// </summary>
        private readonly int iFullCount;
        private readonly int iClearCount;
        /// <summary>
        /// Total bytes accepted by Write.
        /// </summary>
        private readonly int iQueuedBytes;
        /// <summary>
        /// Bytes discarded by Clear; bytes dropped on a send error are not counted here.
        /// </summary>
        private readonly int iClearedBytes;
        /// <summary>
        /// Bytes handed out by Read.
        /// </summary>
        private readonly int iSentBytes;
        /// <summary>
        /// Bytes still queued when the snapshot was taken.
        /// </summary>
        private readonly int iCurrentBytes;

        public SendQueueDiagnostics(int aFlushCount, int aFlushedCount, int aFullCount, int aClearCount, int aQueuedBytes, int aClearedBytes, int aSentBytes, int aCurrentBytes)
        {
            iFlushCount = aFlushCount;
            iFlushedCount = aFlushedCount;
            iFullCount = aFullCount;
            iClearCount = aClearCount;
            iQueuedBytes = aQueuedBytes;
            iClearedBytes = aClearedBytes;
            iSentBytes = aSentBytes;
            iCurrentBytes = aCurrentBytes;
        }

        public int FlushCount
        {
            get
            {
                return iFlushCount;
            }
        }

        public int FlushedCount
        {
            get
            {
                return iFlushedCount;
            }
        }

        public int FullCount
        {
            get
            {
                return iFullCount;
            }
        }

        public int ClearCount
        {
            get
            {
                return iClearCount;
            }
        }

        public int QueuedBytes
        {
            get
            {
                return iQueuedBytes;
            }
        }

        public int ClearedBytes
        {
            get
            {
                return iClearedBytes;
            }
        }

        public int SentBytes
        {
            get
            {
                return iSentBytes;
            }
        }

        public int CurrentBytes
        {
            get
            {
                return iCurrentBytes;
            }
        }
    }
}
