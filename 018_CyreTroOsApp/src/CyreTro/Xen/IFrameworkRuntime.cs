namespace CyreTro.Xen
{
    /// <summary>
    /// The runtime the app runs on.
    /// </summary>
    public interface IFrameworkRuntime
    {
        string VersionString { get; }
    }
}
