/*
 * Describes an award given to an album, naming both the award and the publication, each with its
 * own id and slug.
 */
namespace CyreTro.Qobuz
{
    public interface IAward
    {
        string Slug { get; set; }
        string AwardSlug { get; set; }
        string Name { get; set; }
        long AwardedAt { get; set; }
        long AwardId { get; set; }
        long PublicationId { get; set; }
        string PublicationName { get; set; }
        string PublicationSlug { get ; set; }
    }
}
