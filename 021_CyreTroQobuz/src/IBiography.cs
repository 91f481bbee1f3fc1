/*
 * An artist biography as a short summary and the full content text.
 */
namespace CyreTro.Qobuz
{
    public interface IBiography
    {
        string Summary { get; set; }
        string Content { get; set; }
    }
}
