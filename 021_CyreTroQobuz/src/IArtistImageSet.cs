/*
 * Artist image strings in five sizes from Small to Mega, added to the Images sequence from
 * IImageSet.
 */
namespace CyreTro.Qobuz
{
    public interface IArtistImageSet : IImageSet
    {
        string Small { get; set; }
        string Medium { get; set; }
        string Large { get; set; }
        string Extralarge { get; set; }
        string Mega { get; set; }
    }
}
