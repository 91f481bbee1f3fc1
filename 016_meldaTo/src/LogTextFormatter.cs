/*
 * Renders records as plain text lines: timestamp, properties and message, with params as JSON or
 * the exception text on a following line. Each record ends with the environment's newline, and
 * there is no header or footer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace meldaTo
{
    public class LogTextFormatter : LogFormatter
    {
        public override String Header
        {
            get { return String.Empty; }
        }

        public override String Footer
        {
            get { return String.Empty; }
        }

        public override String LogRecordSeparator
        {
            get { return Environment.NewLine; }
        }

        public override String DoFormat(ILogRecord aLogRecord)
        {
            // Example: a property user=5 and message hello give "<time>:[user-5] hello". With no
            // properties the colon is followed by a space and the message.
            return String.Format("{0}:{1} {2}", aLogRecord.CreatedAt, DoFormatProperties(aLogRecord.Properties), aLogRecord.Message);
        }

        public override String DoFormatParams(ILogRecordParams aLogRecordParams)
        {
            String paramsJsonText = String.Empty;
            if (aLogRecordParams.Params != null)
            {
                paramsJsonText = JsonConvert.SerializeObject(aLogRecordParams.Params);
            }

            // Output is time, message, a newline, then the params JSON, which is empty when Params
            // is null.
            return (String.Format("{0}: {1}{2}{3}", aLogRecordParams.CreatedAt, aLogRecordParams.Message, Environment.NewLine, paramsJsonText, Environment.NewLine));
        }

        public override String DoFormatException(ILogRecordException aLogRecordException)
        {
            if (aLogRecordException.Exception != null)
            {
                // The exception is formatted through its ToString, so its type, message and stack
                // trace follow on the next line.
                return (String.Format("{0}: {1}{2}{3}", aLogRecordException.CreatedAt, aLogRecordException.Message, Environment.NewLine, aLogRecordException.Exception));
            }
            else
            {
                // A record without an exception produces only the time and message.
                return (String.Format("{0}: {1}", aLogRecordException.CreatedAt, aLogRecordException.Message));
            }

        }

        private string DoFormatProperties(IEnumerable<ILogProperty> properties)
        {
            // Null and empty both give an empty string. Otherwise each property becomes
            // [Key-Value], joined by single spaces in enumeration order.
            if (properties == null || !properties.Any())
                return string.Empty;
            else
                return string.Join(" ", properties.Select(p => $"[{p.Key}-{p.Value}]"));
        }
    }
}
