/*
 * Declares the album shape: title and url, a track count, images, the artist, the tracks
 * collection and the actions.
 */
using System;
using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface of the RalvivelObject representing an Album resource
    /// </summary>
    public interface IAlbum : IRalvivelObject, IBrowsableRalvivelObject
    {
        string Title { get; } 
        string Url { get; }
        /// <summary>
        /// Nullable, so an album may come without a release date.
        /// </summary>
        DateTime? ReleaseDate { get; }
        uint NumberOfTracks { get; }
        IReadOnlyList<IImage> Images { get; }
        IArtist Artist { get; }
        IRalvivelObjectCollection Tracks { get; }
        IReadOnlyList<IAction> Actions { get; }
    }
}
