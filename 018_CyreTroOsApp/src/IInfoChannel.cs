namespace CyreTro.Os.App
{
    /// <summary>
    /// The channel a room plays: the name and type of its current source.
    /// </summary>
    public interface IInfoChannel
    {
        string Name { get; }
        /// <summary>
        /// The source type, e.g. Playlist, Radio, Receiver or Disc (see SourceExtensions).
        /// </summary>
        string Type { get; }
        bool Enabled { get; }
    }
}
