namespace CyreTro.Os.App
{
    /// <summary>
    /// One route of a zone master: the device whose audio goes in, and a device it goes out to.
    /// </summary>
    public interface IZoneMapping
    {
        string InputUdn { get; }
        string OutputUdn { get; }
    }
}
