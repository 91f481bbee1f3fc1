/*
 * Template for formatters. Each public Format method calls the matching abstract Do method and
 * appends LogRecordSeparator, so every stored record ends with the separator that
 * LogAppender.LogText later trims. The internal constructor keeps subclasses inside this assembly.
 */
using System;
using Newtonsoft.Json;

namespace meldaTo
{
    public abstract class LogFormatter : ILogFormatter
    {
        public abstract String Header { get; }
        public abstract String Footer { get; }
        public abstract String LogRecordSeparator { get; }

        public abstract string DoFormat(ILogRecord aLogRecord);
        public abstract string DoFormatParams(ILogRecordParams aLogRecordParams);
        public abstract String DoFormatException(ILogRecordException aLogRecordException);

        internal LogFormatter() { }

        public String Format(ILogRecord aLogRecord)
        {
            String output = DoFormat(aLogRecord);
            return (output + LogRecordSeparator);
        }

        public String FormatParams(ILogRecordParams aLogRecordParams)
        {
            String output = DoFormatParams(aLogRecordParams);
            return (output + LogRecordSeparator);
        }

        public String FormatException(ILogRecordException aLogRecordException)
        {
            String output = DoFormatException(aLogRecordException);
            return (output + LogRecordSeparator);
        }
    }
}
