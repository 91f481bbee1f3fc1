/*
 * Maps media tags onto pin categories and tells whether a tag can be pinned, checking against tags
 * read from one static TagManager. pinnableItems and the ToPinType branches list the same nine
 * tags. So a tag for which IsPinnableType returns true has a matching branch in ToPinType, and
 * Album and AlbumTitle, Artist and Composer, and both playlist tags collapse onto shared pin
 * types.
 */
using System.Collections.Generic;
using System.Linq;

namespace CyreTro.Os.App.Pins
{
    public static class PinTagExtensions
    {
        static ITagManager tagManager = new TagManager();

        /// <summary>
        /// Built in a static initializer from tagManager, which works because static field
        /// initializers run in textual order and tagManager is declared above.
        /// </summary>
        static readonly HashSet<ITag> pinnableItems = new HashSet<ITag>
        {
            tagManager.Audio.Album,
            tagManager.Audio.AlbumTitle,
            tagManager.Audio.Artist,
            tagManager.Audio.Composer,
            tagManager.Audio.Playlist,
            tagManager.Playlist.Playlist,
            tagManager.Audio.Track,
            tagManager.Audio.Genre,
            tagManager.Audio.Mix,
        };

        public static EPinType ToPinType(this ITag typeTag)
        {
            // On ITag operands == is a reference comparison, since interfaces carry no overloaded
            // operator. A tag matches only if it is the same object this class's tagManager hands
            // out.
            if (typeTag == tagManager.Audio.Album ||
                typeTag == tagManager.Audio.AlbumTitle)
            {
                return EPinType.Album;
            }
            else if (typeTag == tagManager.Audio.Artist ||
                     typeTag == tagManager.Audio.Composer)
            {
                return EPinType.Artist;
            }
            else if (typeTag == tagManager.Playlist.Playlist ||
                     typeTag == tagManager.Audio.Playlist)
            {
                return EPinType.Playlist;
            }
            else if (typeTag == tagManager.Audio.Track)
            {
                return EPinType.Track;
            }
            else if (typeTag == tagManager.Audio.Genre)
            {
                return EPinType.Genre;
            }
            else if (typeTag == tagManager.Audio.Mix)
            {
                return EPinType.Mix;
            }
            else
            {
                // Any tag not matched above lands here. After the Do.Assert call the method
                // returns Artist as a fallback value.
                Do.Assert(false, "Invalid typeTag given to convert to PinType");
                return EPinType.Artist;
            }
        }
        public static bool IsPinnableType(this ITag typeTag)
        {
            return pinnableItems.Contains(typeTag);
        }
    }
}
