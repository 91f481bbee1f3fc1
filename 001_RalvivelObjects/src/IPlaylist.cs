using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Represents Playlist RalvivelObject. Inside this container contained various Track objects
    /// </summary>
    public interface IPlaylist : IRalvivelObject, IBrowsableRalvivelObject
    {
        /// <summary>
        /// NumberOfTracks is never negative and can differ from the count of Tracks entries.
        /// </summary>
        string Title { get; }
        string Url { get; }
        uint NumberOfTracks { get; }
        IReadOnlyList<IImage> Images { get; }
        IRalvivelObjectCollection Tracks { get; }
        IReadOnlyList<IAction> Actions { get; }
    }
}
