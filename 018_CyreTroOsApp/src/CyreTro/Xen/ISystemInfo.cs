namespace CyreTro.Xen
{
    /// <summary>
    /// The operating system and machine the app runs on, as reports and user agents give them.
    /// </summary>
    public interface ISystemInfo
    {
        EPlatform Platform { get; }
        string VersionString { get; }
        string ServicePack { get; }
        string ComputerName { get; }
    }
}
