/*
 * Records and queries acknowledgement of news campaigns by campaign id.
 */
namespace Kazoo.Core.Models.Newsfeed
{
    public interface INewsfeedStorage
    {
        void Acknowledge(uint aCampaignId);
        bool IsAcknowledged(uint aCampaignId);
    }
}
