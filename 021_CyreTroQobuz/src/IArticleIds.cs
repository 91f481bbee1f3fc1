/*
 * Read-only numeric ids under three fixed keys, exposed by ITrack.ArticleIds.
 */
namespace CyreTro.Qobuz
{
    public interface IArticleIds
    {
        long Lls { get; }
        long Smr { get; }
        long Sm2 { get; }
    }
}
