/*
 * Album artwork strings for small, large and back views, added to the Images sequence from
 * IImageSet.
 */
namespace CyreTro.Qobuz
{
    public interface IAlbumImageSet : IImageSet
    {
        string Small { get; set; }
        string Large { get; set; }
        string Back { get; set; }
    }
}
