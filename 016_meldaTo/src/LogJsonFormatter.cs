/*
 * Serializes each record with Newtonsoft.Json as one JSON object followed by a comma.
 * LogAppender.LogText trims the final comma and adds the brackets, so the whole log reads as a
 * JSON array. Public properties of the record such as CreatedAt, Message and Properties become the
 * object's fields.
 */
using System;
using Newtonsoft.Json;
using meldaTo.Records;

namespace meldaTo
{
    public class LogJsonFormatter : LogFormatter
    {
        public override String Header
        {
            get { return "["; }
        }

        public override String Footer
        {
            get { return "]"; }
        }

        public override String LogRecordSeparator
        {
            get { return ","; }
        }

        public override String DoFormat(ILogRecord aLogRecord)
        {
            return JsonConvert.SerializeObject(aLogRecord);
        }

        public override String DoFormatParams(ILogRecordParams aLogRecordParams)
        {
            return JsonConvert.SerializeObject(aLogRecordParams);
        }

        public override String DoFormatException(ILogRecordException aLogRecordException)
        {
            return JsonConvert.SerializeObject(aLogRecordException);
        }
    }
}
