using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Represents some track in the Playlist.
    /// </summary>
    public interface ITrack : IRalvivelObject
    {
        string Title { get; }
        string Url { get; }
        IReadOnlyList<IImage> Images { get; }
        IReadOnlyList<IStream> Streams { get; }
        /// <summary>
        /// Duration of this track in seconds.
        /// </summary>
        uint Duration { get; }
        /// <summary>
        /// Settable so the album reference can be replaced after parsing.
        /// </summary>
        IAlbum Album { get; set; }
        IArtist Artist { get; }
        IReadOnlyList<IAction> Actions { get; }
    }
}
