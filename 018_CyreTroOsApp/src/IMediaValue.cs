using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The value of one tag: one or more strings, of which Value is the first.
    /// </summary>
    public interface IMediaValue
    {
        string Value { get; }
        IEnumerable<string> Values { get; }
    }
}
