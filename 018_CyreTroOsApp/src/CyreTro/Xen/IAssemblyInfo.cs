using System;

namespace CyreTro.Xen
{
    /// <summary>
    /// What the app's assembly says of itself.
    /// </summary>
    public interface IAssemblyInfo
    {
        string Product { get; }
        Version Version { get; }
        EReleaseQuality ReleaseQuality { get; }
    }
}
