using System;

namespace meldaTo
{
    /// <summary>
    /// A record that also carries an exception.
    /// </summary>
    public interface ILogRecordException : ILogRecord
    {
        Exception Exception { get; }
    }
}
