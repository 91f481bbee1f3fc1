namespace CyreTro.Os.Support
{
    /// <summary>
    /// The host's UPnP device stack for publishing local devices. The app offers none, so it has no members.
    /// </summary>
    public interface ISupportUpnpServer
    {
    }
}
