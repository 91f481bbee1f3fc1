using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The text values a string-enum configuration key allows.
    /// </summary>
    public interface IStringEnumValueMetadata
    {
        IEnumerable<string> Values { get; }
    }
}
