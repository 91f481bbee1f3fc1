/*
 * Keeps formatted log text in a StringBuilder and returns it for LogText, optionally capped at a
 * maximum number of characters by dropping the oldest ones.
 */
using System;
using System.Text;

namespace meldaTo
{
    public class LogMemoryAppender : LogAppender
    {
        /// <summary>
        /// Static, so every memory appender shares this one lock.
        /// </summary>
        private static object iLock = new object();

        StringBuilder iLogText;

        /// <summary>
        /// Zero, as left by the parameterless constructor, means no cap.
        /// </summary>
        private int iMaxSize;

        public LogMemoryAppender()
            : base()
        {
            iLogText = new StringBuilder();
        }

        public LogMemoryAppender(int aMaxSize)
            : this()
        {
            if (!(aMaxSize > 0))
            {
                throw new Exception("Max Size Argument is less than 1");
            }
            iMaxSize = aMaxSize;
        }

        protected override void DoWrite(String aMessage)
        {
            lock (iLock)
            {
                iLogText.Append(aMessage);

                if (iMaxSize > 0 && iLogText.Length >= iMaxSize)
                {
                    // Keeps only the last iMaxSize characters: with iMaxSize 10 and 14 characters,
                    // the first 4 are removed. The cut may fall inside a record.
                    iLogText.Remove(0, iLogText.Length - iMaxSize);
                }
            }
        }

        public void Clear()
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogMemoryAppender");
            }

            lock (iLock)
            {
                iLogText.Clear();
                iLogEntryCount = 0;
            }

        }

        protected override String GetLogText()
        {
            lock (iLock)
            {
                return iLogText.ToString();
            }
        }
    }
}
