namespace CyreTro.Os.Support
{
    /// <summary>
    /// The network adapter discovery runs on.
    /// </summary>
    public interface IAdapter
    {
        /// <summary>
        /// The adapter's IPv4 address (first octet in the low byte), or null when none is connected.
        /// </summary>
        uint? Address { get; }
    }
}
