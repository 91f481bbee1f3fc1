/*
 * Adds a read-only exception to a log record. LogTextFormatter writes it after the message, and a
 * null exception gives just the time and message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace meldaTo.Records
{
    public class LogRecordException : LogRecord, ILogRecordException
    {
        Exception iException;

        public LogRecordException(String aMessage, Exception aException, IEnumerable<ILogProperty> aProperties)
            : base(aMessage, aProperties)
        {
            iException = aException;
        }

        public LogRecordException(String aMessage, Exception aException)
            : this(aMessage, aException, Enumerable.Empty<ILogProperty>())
        {
        }

        public Exception Exception
        {
            get { return iException; }
        }
    }
}
