/*
 * Audio file and RSS feed strings attached to an article through IArticle.Podcasts.
 */
using System.Collections.Generic;
namespace CyreTro.Qobuz
{
    public interface IPodcasts
    {
        List<string> AudioFiles { get; set; }
        List<string> RssFeeds { get; set; }
    }
}
