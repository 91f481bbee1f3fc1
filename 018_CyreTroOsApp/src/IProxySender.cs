namespace CyreTro.Os.App
{
    /// <summary>
    /// Proxy onto a device's Sender service, which offers the room's audio to receivers.
    /// </summary>
    public interface IProxySender : IProxy
    {
        IWatchable<ISenderMetadata> Metadata { get; }
    }
}
