/*
 * Base for image sets: exposes images as one string sequence, which IAlbumImageSet and
 * IArtistImageSet extend with named sizes.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface IImageSet
    {
        IEnumerable<string> Images { get; }
    }
}
