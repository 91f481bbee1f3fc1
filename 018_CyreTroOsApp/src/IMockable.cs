using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Something the mocking scripts can drive: the first word is the command, the rest are its
    /// arguments.
    /// </summary>
    public interface IMockable
    {
        void Execute(IEnumerable<string> aValue);
    }
}
