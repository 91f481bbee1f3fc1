/*
 * Read-only summary of an article, with link, price and currency, type, label and description.
 */
namespace CyreTro.Qobuz
{
    public interface IArticleOverview
    {
        long Id { get; }
        string Url { get; }
        double Price { get; }
        string Currency { get; }
        string Type { get; }
        string Label { get; }
        string Description { get; }
    }
}
