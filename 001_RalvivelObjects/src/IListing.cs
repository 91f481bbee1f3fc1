using System.Collections.Generic;

namespace Ralvivel.Objects
{
    /// <summary>
    /// Interface for the listings (different representations and orders of the browse items via UI or other representation coding).
    /// The description text resides inside the title of the LISTING object.
    /// Listings are mandatory to produce list, descriptions and copyright information.
    /// </summary>
    public interface IListing : IRalvivelObject, IBrowsableRalvivelObject
    {
        /// <summary>
        /// Images may be empty but never null, because FromJson drops a listing whose images parse
        /// to null.
        /// </summary>
        string Title { get; }
        string Url { get; }
        IReadOnlyList<IImage> Images { get; }
        /// <summary>
        /// Content of the LISTING object. Can contain following kind of objects:
        /// <br/>
        /// IGenericContainerItem:
        /// <br/>
        /// Album, Artist, Place, Genre, Language, Radio, Playlist
        /// <br/>
        /// Audio-visual media items contained in a Listing must use one of these types: Message, Filter, Form, Track, Program or Directory
        /// </summary>
        IRalvivelObjectCollection Content { get; }
    }
}
