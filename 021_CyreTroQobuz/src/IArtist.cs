/*
 * Describes an artist with profile text, images and album counts. Here Id is a string, unlike the
 * numeric Id of IAlbumContributor.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface IArtist
    {
        string Id { get; set; }
        uint AlbumsCount { get; set; }
        string Slug { get; set; }
        string Name { get; set; }
        /// <summary>
        /// Artwork comes both as the structured Image set and as the single Picture string.
        /// </summary>
        IArtistImageSet Image { get; set; }
        string Picture { get; set; }
        IBiography Biography { get; set; }
        uint AlbumsAsPrimaryComposerCount { get; set; }
        uint AlbumsAsPrimaryArtistCount { get; set; }
        List<uint> SimilarArtistIds { get; }
        uint? FavouritedAt { get; set; }
    }
}
