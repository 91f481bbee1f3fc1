/*
 * Read-only record label data for an album, with id, name, slug and numeric counts.
 */
namespace CyreTro.Qobuz
{
    public interface IRecordLabel
    {
        uint Id { get; }
        string Name { get; }
        string Slug { get; }
        long SupplierId { get; }
        long AlbumsCount { get; }
    }
}
