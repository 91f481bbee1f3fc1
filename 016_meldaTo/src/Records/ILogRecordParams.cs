using System.Collections.Generic;

namespace meldaTo
{
    /// <summary>
    /// A record that also carries a key/value dictionary.
    /// </summary>
    public interface ILogRecordParams : ILogRecord
    {
        IDictionary<string, object> Params { get; }
    }
}
