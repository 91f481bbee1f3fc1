/*
 * Describes an editorial article with text, media, category and source fields, plus audio file and
 * feed lists reached through Podcasts.
 */
using System;
namespace CyreTro.Qobuz
{
    public interface IArticle
    {
        string Abstract { get; set; }
        string Status { get; set; }
        string Image { get; set; }
        string Type { get; set; }
        string Url { get; set; }
        /// <summary>
        /// PublishedAt is a plain number, not a DateTimeOffset, so whoever fills it decides its
        /// unit.
        /// </summary>
        long PublishedAt { get; set; }
        long RootCategory { get; set; }
        string Content { get; set; }
        long Id { get; set; }
        IPodcasts Podcasts { get; set; }
        string Author { get; set; }
        string Title { get; set; }
        string Category { get; set; }
        string Thumbnail { get; set; }
        string Source { get; set; }
        string SourceImage { get; set; }
    }
}
