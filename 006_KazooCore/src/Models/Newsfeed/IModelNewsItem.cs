/*
 * A news item with a URI, localised text, a campaign id and an acknowledgement flag.
 */
namespace Kazoo.Core.Models.Newsfeed
{
    public interface IModelNewsItem
    {
        string Uri { get; }
        string LocalisedMessage { get; }
        uint CampaignId { get; }
        bool IsAcknowledged { get; }
    }
}
