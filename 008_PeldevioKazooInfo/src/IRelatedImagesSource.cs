/*
 * Creates a disposable related-images handle for one artist name.
 */
namespace Peldevio.Kazoo.Info
{
    public interface IRelatedImagesSource
    {
        IRelatedImages GetRelatedImages(string aArtistName);
    }
}
