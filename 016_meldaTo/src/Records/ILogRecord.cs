using System.Collections.Generic;

namespace meldaTo
{
    /// <summary>
    /// One entry of a log: when it was made, its message and its properties.
    /// </summary>
    public interface ILogRecord
    {
        string CreatedAt { get; }
        string Message { get; }
        IEnumerable<ILogProperty> Properties { get; }
    }
}
