namespace Kazoo.Core
{
    /// <summary>
    /// The tile of a music library endpoint, a media server or the phone's music.
    /// </summary>
    public interface IMyMusicTile : IMediaEndpointTile
    {
    }
}
