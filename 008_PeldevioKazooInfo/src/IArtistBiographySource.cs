/*
 * Creates a disposable biography handle for one artist name.
 */
namespace Peldevio.Kazoo.Info
{
    public interface IArtistBiographySource
    {
        IArtistBiography GetArtistBiography(string aArtistName);
    }
}
