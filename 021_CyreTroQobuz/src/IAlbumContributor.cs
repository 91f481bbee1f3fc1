/*
 * Describes a person credited on an album, as used for the album's Artist and Composer.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface IAlbumContributor
    {
        long Id { get; set; }
        string Name { get; set; }
        string Slug { get; set; }
        long AlbumsCount { get; set; }
        object Picture { get; set; }
        uint AlbumsAsPrimaryArtistCount { get; set; }
        /// <summary>
        /// SimilarArtistIds has no setter; the implementation owns the list reference.
        /// </summary>
        List<uint> SimilarArtistIds { get;}
    }
}
