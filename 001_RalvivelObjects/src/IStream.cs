namespace Ralvivel.Objects
{
    /// <summary>
    /// This RalvivelObject interface contain information about URL and ID of the media stream.
    /// This needs to be presented before call to the PLAY command in order to play media content resources.
    /// </summary>
    public interface IStream
    {
        /// <summary>
        /// Id comes from the stream's item id, and Url is the playable address.
        /// </summary>
        string Id { get; }
        string Url { get; }
    }
}
