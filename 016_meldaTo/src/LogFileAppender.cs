/*
 * Base for appenders that write through a TextWriter over a Stream, which subclasses open and
 * assign to iStream and iTextWriter. Flushing is serialized by a lock shared by every instance of
 * this class and its subclasses. A moderated flush goes to a moderator when a nonzero throttle
 * timeout was given; otherwise the writer is flushed at once. Dispose stops the moderator,
 * flushes, marks the appender disposed, then closes writer and stream.
 */
using System;
using CyreTro.Os.App;
using CyreTro.Xen;

namespace meldaTo
{
    public abstract class LogFileAppender : LogAppender, ILogFileAppender
    {
        /// <summary>
        /// Static, so all file appenders contend for the same lock, not just this instance.
        /// </summary>
        protected static object iLock = new object();

        protected System.IO.Stream iStream;
        protected System.IO.TextWriter iTextWriter;

        IModerator iFlushModerator;

        protected readonly IFileSystem iFileSystem;

        internal event EventHandler<EventArgs> EventFlushed;

        public LogFileAppender(IFileSystem aFileSystem, uint aFlushThrottledTimeout)
        {
            iFileSystem = aFileSystem;

            // A timeout of zero leaves iFlushModerator null, which makes every moderated flush
            // immediate.
            if (aFlushThrottledTimeout > 0u)
            {
                iFlushModerator = new ModeratorWaitUntilQuiet(aFlushThrottledTimeout, FlushTextWriter);
            }
        }

        internal void DisposeTextWriter()
        {
            lock (iLock)
            {
                try
                {
                    if (iTextWriter != null)
                    {
                        iTextWriter.Dispose();
                        iTextWriter = null;
                    }

                    if (iStream != null)
                    {
                        iStream.Dispose();
                        iStream = null;
                    }
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        public override void Dispose()
        {
            lock (iLock)
            {
                // Dispose of moderator before flush appender
                // Flush text writer before dispose appender
                if (iFlushModerator != null)
                {
                    iFlushModerator.Dispose();
                    iFlushModerator = null;
                }

                FlushTextWriter();
                base.Dispose();
                DisposeTextWriter();
            }
        }

        public void Flush()
        {
            Flush(aModerated: false);
        }

        protected virtual void Flush(bool aModerated)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogFileAppender");
            }

            lock (iLock)
            {
                // Moderated requests only signal the moderator, which was built with
                // FlushTextWriter as its callback. The public Flush always passes false.
                if (aModerated && iFlushModerator != null)
                {
                    iFlushModerator.Signal();
                }
                else
                {
                    FlushTextWriter();
                }
            }
        }

        private void FlushTextWriter()
        {
            lock (iLock)
            {
                // Does nothing when no writer is open, including after DisposeTextWriter; an
                // IOException from the flush is swallowed.
                if (iTextWriter != null)
                {
                    try
                    {
                        EventFlushed?.Invoke(this, EventArgs.Empty); // Raise event before flushing
                        iTextWriter.Flush();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }
    }
}
