/*
 * Holds one log entry's creation time, message and properties. The formatters read it, and the
 * JSON formatter serializes its public properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace meldaTo.Records
{
    public class LogRecord : ILogRecord
    {
        String iCreatedAt;
        String iMessage;
        IEnumerable<ILogProperty> iProperties;

        /// <summary>
        /// Leaves every field null; the public setters allow filling it afterwards.
        /// </summary>
        public LogRecord()
        {
        }

        public LogRecord(String aMessage)
        {
            // Captured when the record is built, not when it is flushed, as text in the current
            // culture's default date format.
            iCreatedAt = DateTime.Now.ToString();
            iMessage = aMessage;
            iProperties = Enumerable.Empty<ILogProperty>();
        }

        public LogRecord(String aMessage, IEnumerable<ILogProperty> aProperties)
            : this(aMessage)
        {
            iProperties = aProperties;
        }

        public String CreatedAt
        {
            get { return (iCreatedAt); }
            set { iCreatedAt = value; }
        }

        public String Message
        {
            get { return (iMessage); }
            set { iMessage = value; }
        }

        public IEnumerable<ILogProperty> Properties
        {
            get { return (iProperties); }
            set { iProperties = value; }
        }
    }
}
