/*
 * Adds a read-only dictionary of named values to a log record; LogTextFormatter writes it as JSON
 * after the message.
 */
using System.Collections.Generic;
using System.Linq;

namespace meldaTo.Records
{
    public class LogRecordParams : LogRecord, ILogRecordParams
    {
        IDictionary<string, object> iParams;

        /// <summary>
        /// Passes an empty LogProperty sequence, which is accepted as
        /// IEnumerable&lt;ILogProperty&gt; by covariance.
        /// </summary>
        public LogRecordParams(string aMessage, IDictionary<string, object> aParams)
            : this(aMessage, aParams, Enumerable.Empty<LogProperty>())
        {
        }

        public LogRecordParams(string aMessage, IDictionary<string, object> aParams, IEnumerable<ILogProperty> aProperties)
            : base(aMessage, aProperties)
        {
            iParams = aParams;
        }

        public IDictionary<string, object> Params
        {
            get { return iParams; }
        }
    }
}
