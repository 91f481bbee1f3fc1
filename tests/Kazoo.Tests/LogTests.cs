/*
 * Exercises the log appenders. It covers a rolling appender that buffers records and then writes
 * them to a file named for the day, and a single-file appender over the file system. It also
 * covers a memory appender with a size cap, the JSON and text formatters, and a log that keeps
 * writing when one of its appenders fails. Writes that happen in the background are checked by
 * polling with WaitFor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using CyreTro.Xen.Storage;
using meldaTo;
using meldaTo.Appenders;
using meldaTo.Records;
using Newtonsoft.Json;
using Xunit;

namespace Kazoo.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Polls up to 100 times with 50 ms sleeps, about five seconds in all. It then asserts the
        /// condition once more, so a timeout fails the test instead of passing silently.
        /// </summary>
        private static void WaitFor(Func<bool> aCondition)
        {
            for (int i = 0; i < 100 && !aCondition(); i++)
            {
                Thread.Sleep(50);
            }
            Assert.True(aCondition());
        }

        [Fact]
        public void RollingFileAppenderKeepsRecordsUntilItsBufferIsFullThenAppendsThemToTheDayFileAndPrunesOldDays()
        {
            using (var temp = new TempFolder())
            {
                var storage = new FileSystem(temp).CreateLocalApplicationStorage().Result;
                string logDirectory = Path.Combine(storage.Path, "Logs");
                Directory.CreateDirectory(logDirectory);
                // A file named for a long-past day is expected to be pruned, while notes, whose
                // name is not a day, must survive.
                File.WriteAllText(Path.Combine(logDirectory, "2000-01-01"), "old");
                File.WriteAllText(Path.Combine(logDirectory, "notes"), "kept");
                // The day file name uses the local date in yyyy-MM-dd form, the same form the old
                // file uses.
                string dayFile = Path.Combine(logDirectory, DateTime.Now.ToString("yyyy-MM-dd"));

                // With a buffer of 100, the short first record stays in memory. The next record,
                // 100 characters long, fills the buffer and triggers both the write and the
                // pruning.
                using (var appender = new LogRollingFileAppender(logDirectory, TimeSpan.FromHours(1), 100, 7))
                {
                    var log = new Log(appender).With("Room", "Kitchen");
                    log.Write("first");
                    // Gives any background write time to happen, so the missing file shows the
                    // record really is still buffered.
                    Thread.Sleep(100);
                    Assert.False(File.Exists(dayFile));

                    log.Write(new string('x', 100));
                    // The day file and the pruning are waited for together because both follow
                    // from the same flush.
                    WaitFor(() => File.Exists(dayFile) && !File.Exists(Path.Combine(logDirectory, "2000-01-01")));
                    WaitFor(() => File.ReadAllText(dayFile).Contains("xxx"));
                    string text = File.ReadAllText(dayFile);
                    Assert.Contains("[Room-Kitchen] first", text);
                    // Records reach the file in the order written, and the property added with
                    // With shows as [Room-Kitchen] before the message.
                    Assert.True(text.IndexOf("first") < text.IndexOf("xxx"));
                    Assert.True(File.Exists(Path.Combine(logDirectory, "notes")));
                }
            }
        }

        [Fact]
        public void RollingFileAppenderWritesItsBufferedRecordsWhenDisposed()
        {
            using (var temp = new TempFolder())
            {
                string logDirectory = Path.Combine(temp.Path, "Logs");
                // A 4096 buffer is far larger than one record, so only Dispose can write it out.
                // The Logs directory is never created here, so the appender must create it.
                var appender = new LogRollingFileAppender(logDirectory, TimeSpan.FromHours(1), 4096, 7);
                new Log(appender).Write("buffered");
                appender.Dispose();

                Assert.Contains("buffered", File.ReadAllText(Path.Combine(logDirectory, DateTime.Now.ToString("yyyy-MM-dd"))));
            }
        }

        [Fact]
        public void SingleFileAppenderOverFileSystemReadsBackWhatTheLogWrote()
        {
            using (var temp = new TempFolder())
            using (var appender = new LogSingleFileAppender(new FileSystem(temp), string.Empty, "UserLog.txt", 500))
            {
                var log = new Log(appender);
                log.Write("started");
                // The format overload fills {0} with 3, giving "3 rooms".
                log.Write("{0} rooms", 3);

                Assert.Contains("started", appender.LogText);
                Assert.Contains("3 rooms", appender.LogText);
                Assert.Equal(2u, appender.LogEntryCount);
                Assert.True(File.Exists(Path.Combine(temp.Path, "UserLog.txt")));
            }
        }

        [Fact]
        public void JsonFormatterOutputReadsBackAsTheRecords()
        {
            var appender = new LogMemoryAppender() { Format = new LogJsonFormatter() };
            var log = new Log(appender);
            log.With("tag", "Play").Write("one");
            log.Write("two");

            // With the JSON formatter, the memory appender's text must read back as one JSON array
            // of records. The property converter is needed for Properties to deserialise.
            var records = JsonConvert.DeserializeObject<List<LogRecord>>(appender.LogText, new LogPropertyConverter());

            Assert.Equal(2, records.Count);
            Assert.Equal("one", records[0].Message);
            var property = Assert.Single(records[0].Properties);
            Assert.Equal("tag", property.Key);
            Assert.Equal("Play", property.Value);
            Assert.Equal("two", records[1].Message);
            // A property added with With belongs only to the log that With returned, so the
            // original log's record has none.
            Assert.Empty(records[1].Properties);
        }

        [Fact]
        public void TextFormatterKeepsTheMessageOfARecordWithoutException()
        {
            var appender = new LogMemoryAppender();
            // The cast picks the overload taking an Exception. With null passed there, the text
            // formatter must still print ": " followed by the message.
            new Log(appender).Write("no exception", (Exception)null);

            Assert.Contains(": no exception", appender.LogText);
        }

        [Fact]
        public void MemoryAppenderKeepsOnlyTheNewestCharactersUpToItsSizeAndClearResetsTheCount()
        {
            // Format set to null stores the bare message text, so the character counts are exact.
            // "abcdef" plus "ghijkl" is 12 characters, and keeping the newest 10 drops "ab".
            var appender = new LogMemoryAppender(10) { Format = null };
            var log = new Log(appender);
            log.Write("abcdef");
            log.Write("ghijkl");

            Assert.Equal("cdefghijkl", appender.LogText);
            // The count is of records written, not of records still whole in the text.
            Assert.Equal(2u, appender.LogEntryCount);

            appender.Clear();
            Assert.Equal(string.Empty, appender.LogText);
            Assert.Equal(0u, appender.LogEntryCount);
            // A size of zero is refused when the appender is constructed.
            Assert.Throws<Exception>(() => new LogMemoryAppender(0));
        }

        [Fact]
        public void AFailingAppenderDoesNotStopTheOthers()
        {
            var disposed = new LogMemoryAppender();
            // The disposed appender fails when written to, and the log must still hand the record
            // to the next appender.
            disposed.Dispose();
            var appender = new LogMemoryAppender() { Format = null };
            var log = new Log();
            log.AddAppender(disposed);
            log.AddAppender(appender);

            log.Write("still written");

            Assert.Equal("still written", appender.LogText);
        }
    }
}
