/*
 * Buffers formatted log lines in memory and, on a background task, appends them to one file per
 * day in logDirectory, named from the date. A flush starts when the buffer reaches
 * maxBufferSizeBytes, when the day has changed since the last flush, or when flushTimeout has
 * passed. These conditions are checked after each write, after either setting changes, and by a
 * timer firing every flushTimeout. Only one flush task runs at a time. It swaps the buffer out
 * under lockObj and writes it outside the lock, restores it ahead of newer text if the write
 * fails, then deletes dated files older than maxFileCount days.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace meldaTo.Appenders
{
    public class LogRollingFileAppender : LogAppender, ILogFileAppender
    {
        private const int kMaxFlushRetries = 5;

        private readonly string logDirectory;

        private long maxBufferSizeBytes;
        private TimeSpan flushTimeout;
        private int maxFileCount;

        private readonly object lockObj;
        /// <summary>
        /// Calls TriggerFlushIfRequired on a thread-pool thread every flushTimeout, so buffered
        /// text is written even when no more messages arrive.
        /// </summary>
        private readonly Timer flushTimer;

        private System.Text.StringBuilder buffer;
        /// <summary>
        /// Not null while a flush runs. ShouldFlush and FlushTask check it so at most one flush
        /// task exists, and the task clears it in its finally block.
        /// </summary>
        private Task flushTask;
        private long bufferSizeBytes;
        /// <summary>
        /// Time the buffer was last swapped out. It drives both the timeout and the day-change
        /// conditions, and is restored if the file write fails.
        /// </summary>
        private DateTime lastFlush;
        private bool disposed;

        public LogRollingFileAppender(
            string logDirectory,
            TimeSpan flushTimeout,
            long maxBufferSizeBytes,
            int maxFileCount)
        {
            this.logDirectory = logDirectory;
            this.flushTimeout = flushTimeout;
            this.maxBufferSizeBytes = maxBufferSizeBytes;
            this.maxFileCount = maxFileCount;

            lockObj = new object();
            buffer = new System.Text.StringBuilder();
            bufferSizeBytes = 0;

            lastFlush = DateTime.Now;

            flushTimer = new Timer(_ => TriggerFlushIfRequired());
            flushTimer.Change(flushTimeout, flushTimeout);
        }

        public TimeSpan FlushTimeout
        {
            get
            {
                lock (lockObj)
                {
                    return flushTimeout;
                }
            }
            set
            {
                lock(lockObj)
                {
                    flushTimeout = value;
                    flushTimer.Change(flushTimeout, flushTimeout);
                }

                // The new timeout is checked right away, so shortening it can start a flush at
                // once.
                TriggerFlushIfRequired();
            }
        }

        public long MaxBufferSizeBytes
        {
            get
            {
                lock(lockObj)
                {
                    return maxBufferSizeBytes;
                }
            }
            set
            {
                lock (lockObj)
                {
                    maxBufferSizeBytes = value;
                }

                // A lowered limit may already be exceeded by the current buffer, so the check runs
                // right away.
                TriggerFlushIfRequired();
            }
        }

        private string GetFileName(DateTime dateTime)
        {
            // Gives a four-digit year, then a two-digit month and day, joined by hyphens. Prune
            // depends on this shape parsing as a date.
            return $"{dateTime.Year:D2}-{dateTime.Month:D2}-{dateTime.Day:D2}";
        }

        protected override void DoWrite(string aMessage)
        {
            lock (lockObj)
            {
                buffer.AppendLine(aMessage);
                // Counts only the UTF-8 bytes of the message, not the line break AppendLine adds,
                // so the buffer is slightly larger than bufferSizeBytes says.
                bufferSizeBytes += System.Text.Encoding.UTF8.GetByteCount(aMessage);
            }

            TriggerFlushIfRequired();
        }

        private bool ShouldFlush
        {
            get
            {
                lock (lockObj)
                {
                    bool bufferFull = bufferSizeBytes >= maxBufferSizeBytes;

                    var nextDay = DateTime.Now.Date != lastFlush.Date;
                    var flushTimeout = lastFlush.Add(this.flushTimeout) <= DateTime.Now;

                    // Example: with maxBufferSizeBytes 4096 and 100 bytes buffered, nothing
                    // flushes until the timeout passes or the date changes. An empty buffer never
                    // flushes, nor does a disposed appender or one whose flush is already running.
                    return (bufferFull || nextDay || flushTimeout)
                        && bufferSizeBytes > 0
                        && !disposed
                        && flushTask == null;
                }
            }
        }

        private void TriggerFlushIfRequired()
        {
            if (ShouldFlush)
            {
                Flush();
            }
        }

        public void Flush()
        {
            FlushTask();
        }

        protected override String GetLogText()
        {
            string currentBufferText;

            lock(lockObj)
            {
                // Joining the single builder yields its buffered text.
                currentBufferText = string.Join(Environment.NewLine, buffer);
            }

            try
            {
                var filePath = Path.Combine(logDirectory, GetFileName(DateTime.Now));

                // Disk text comes first because the buffer holds only lines newer than the last
                // successful append.
                if (File.Exists(filePath))
                {
                    var fileText = File.ReadAllText(filePath);
                    return fileText + currentBufferText;
                }
            }
            catch
            {
                // Ignore issues related to reading log text, just return buffer
                // Buffer will be available in memory until application restart if
                // there is an issue at file level. 
            }

            return currentBufferText;
        }

        public Task FlushTask()
        {
            lock(lockObj)
            {
                if(disposed)
                {
                    return Task.CompletedTask;
                }

                // A caller arriving while a flush runs gets the running task instead of starting
                // another.
                if(flushTask == null)
                {
                    // The task locks lockObj again, so it cannot go on until this method releases
                    // the lock. This means flushTask is assigned before the task can clear it.
                    flushTask = Task.Run(() =>
                    {
                        long sizeBytes = 0;

                        DateTime oldLastFlush = lastFlush;
                        StringBuilder oldBuffer;

                        lock(lockObj)
                        {
                            oldBuffer = buffer;
                            buffer = new StringBuilder();
                            sizeBytes = bufferSizeBytes;
                            bufferSizeBytes = 0;
                            lastFlush = DateTime.Now;
                        }

                        try
                        {
                            try
                            {
                                // The file name is taken at write time, so text buffered before
                                // midnight but flushed after it goes into the new day's file.
                                var filePath = Path.Combine(logDirectory, GetFileName(DateTime.Now));

                                if(!Directory.Exists(logDirectory))
                                {
                                    Directory.CreateDirectory(logDirectory);
                                }

                                File.AppendAllText(filePath, oldBuffer.ToString());
                            }
                            catch(Exception)
                            {
                                lock (lockObj)
                                {
                                    // Revert the state of the oldBuffer back into the
                                    // current buffer as swallowed writes should
                                    // be retried in the next flush 
                                    var curBuffer = buffer;
                                    buffer = oldBuffer;
                                    buffer.Append(curBuffer.ToString());

                                    bufferSizeBytes += sizeBytes;
                                    lastFlush = oldLastFlush;
                                }

                                // Rethrowing faults the returned task, so Dispose and any caller
                                // waiting on FlushTask see the failure, while the finally block
                                // still prunes and clears flushTask.
                                throw;
                            }
                        }
                        finally
                        {
                            try
                            {
                                Prune();
                            }
                            catch (Exception)
                            {
                                // Ignore pruning issues
                            }

                            lock(lockObj)
                            {
                                // Cleared last, so a new flush can start only after pruning has
                                // finished.
                                flushTask = null;
                            }
                        }
                    });
                }

                return flushTask;
            }
        }

        private void Prune()
        {
            // Delete any files older than {maxFileCount} days
            var files = Directory.GetFiles(logDirectory);

            foreach(var file in files)
            {
                var fileName = Path.GetFileName(file);

                // Only names that parse as a date are considered, taken as that day's midnight.
                // With maxFileCount 7, a file dated seven days earlier is more than 7 days old
                // once today's midnight has passed, so it is deleted, while files for today and
                // the six days before stay.
                if(DateTime.TryParse(fileName + " 00:00:00", out DateTime d))
                {
                    if(DateTime.Now - d > new TimeSpan(maxFileCount, 0, 0, 0))
                    {
                        File.Delete(file);
                    }
                }
            }
        }

        public override void Dispose()
        {
            // The first pass waits for any running flush, the second writes what is still buffered.
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    FlushTask().Wait();
                }
                catch (Exception)
                {
                    // Ignore write issues on dispose
                }
            }

            lock(lockObj)
            {
                // Once set, new flushes are refused.
                disposed = true;
            }

            // The timer stops only after disposed is set, so a late tick finds ShouldFlush false.
            flushTimer.Dispose();

            base.Dispose();
        }
    }
}
