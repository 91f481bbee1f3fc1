/*
 * Base for appenders. Each Write overload builds a record from the message and properties, has the
 * current formatter turn it into text, counts the entry and passes the text to the subclass's
 * DoWrite. The four overloads without a properties argument forward with an empty sequence.
 * LogText reads back what the subclass stored through GetLogText and wraps it in the formatter's
 * header and footer. Every public member except LogEntryCount throws ObjectDisposedException once
 * Dispose has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using meldaTo.Records;

namespace meldaTo
{
    public abstract class LogAppender : ILogAppender, IDisposable
    {
        /// <summary>
        /// Defaults to LogTextFormatter. It may be set to null through Format, and then messages
        /// are passed to DoWrite unformatted.
        /// </summary>
        ILogFormatter iLogFormatter;

        protected bool iIsDisposed;

        /// <summary>
        /// Incremented before DoWrite, so a write that throws inside DoWrite is still counted;
        /// LogMemoryAppender.Clear resets it.
        /// </summary>
        protected uint iLogEntryCount;

        public LogAppender()
        {
            iLogFormatter = new LogTextFormatter() as ILogFormatter;
        }

        protected abstract void DoWrite(string aMessage);
        protected abstract string GetLogText();

        public void Write(string aMessage)
        {
            Write(aMessage, Enumerable.Empty<ILogProperty>());
        }

        public void Write(string aMessage, IDictionary<string, object> aParams)
        {
            Write(aMessage, aParams, Enumerable.Empty<LogProperty>());
        }

        public void Write(string aMessage, Exception aException)
        {
            Write(aMessage, aException, Enumerable.Empty<ILogProperty>());
        }

        public void Write(string aFormat, params object[] aArg)
        {
            Write(aFormat, Enumerable.Empty<ILogProperty>(), aArg);
        }

        public void Write(string aMessage, IEnumerable<ILogProperty> aProperties)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }

            String output = aMessage;

            if (iLogFormatter != null)
            {
                output = iLogFormatter.Format(new LogRecord(aMessage, aProperties));
            }

            // Wraps at the uint limit: after 4294967295 entries the next write makes it 0.
            iLogEntryCount = unchecked(iLogEntryCount + 1); // We don't care if it overflows
            DoWrite(output);
        }

        public void Write(string aFormat, IEnumerable<ILogProperty> aProperties, params object[] aArg)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }

            // Without a formatter the format string is written as given; aArg is applied only
            // inside the formatter branch.
            String output = aFormat;

            if (iLogFormatter != null)
            {
                output = iLogFormatter.Format(new LogRecord(String.Format(aFormat, aArg), aProperties));
            }

            iLogEntryCount = unchecked(iLogEntryCount + 1); // We don't care if it overflows
            DoWrite(output);
        }

        public void Write(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }

            // Without a formatter the params dictionary is dropped and only the message is
            // written.
            String output = aMessage;

            if (iLogFormatter != null)
            {
                output = iLogFormatter.FormatParams(new LogRecordParams(aMessage, aParams, aProperties));
            }

            iLogEntryCount = unchecked(iLogEntryCount + 1); // We don't care if it overflows
            DoWrite(output);
        }

        public void Write(string aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }

            // With no formatter only the exception's message is kept, or the message when there is
            // no exception.
            String output = aException?.Message ?? aMessage;

            if (iLogFormatter != null)
            {
                output = iLogFormatter.FormatException(new LogRecordException(aMessage, aException, aProperties));
            }

            iLogEntryCount = unchecked(iLogEntryCount + 1); // We don't care if it overflows
            DoWrite(output);
        }

        public ILogFormatter Format
        {
            get
            {
                if (iIsDisposed)
                {
                    throw new ObjectDisposedException("LogAppender");
                }
                return iLogFormatter;
            }
            set
            {
                if (iIsDisposed)
                {
                    throw new ObjectDisposedException("LogAppender");
                }
                iLogFormatter = value;
            }
        }

        public String LogText
        {
            get
            {
                if (iIsDisposed)
                {
                    throw new ObjectDisposedException("LogAppender");
                }

                if (iLogFormatter != null)
                {
                    return (iLogFormatter.Header + GetLogText().TrimEnd(iLogFormatter.LogRecordSeparator.ToCharArray()) + iLogFormatter.Footer);
                }
                else
                {
                    // If the LogFormatter is null there is nothing we can do with the records in the log because 
                    // we don't know how to turn them back into human readable text.  This is the best we can do:
                    return (GetLogText());
                }
            }
        }

        public uint LogEntryCount
        {
            get { return (iLogEntryCount); }
        }

        /// <summary>
        /// A second call throws ObjectDisposedException instead of doing nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (iIsDisposed)
            {
                throw new ObjectDisposedException("LogAppender");
            }
            iIsDisposed = true;
        }
    }
}
