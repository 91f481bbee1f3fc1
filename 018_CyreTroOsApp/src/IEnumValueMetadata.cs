using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// The integer values an enum configuration key allows.
    /// </summary>
    public interface IEnumValueMetadata
    {
        IEnumerable<int> Values { get; }
    }
}
