namespace CyreTro.Os.App
{
    /// <summary>
    /// How a sender presents itself to receivers.
    /// </summary>
    public interface ISenderMetadata
    {
        string Name { get; }
        /// <summary>
        /// The address receivers play the sender's stream from.
        /// </summary>
        string Uri { get; }
    }
}
