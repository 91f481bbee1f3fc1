/*
 * Exposes the current news item, which may be absent, and acknowledges a given item.
 */
using CyreTro.Os.App;

namespace Kazoo.Core.Models.Newsfeed
{
    public interface IModelNewsfeed
    {
        IWatchable<INullableValue<IModelNewsItem>> Current { get; }
        void Acknowledge(IModelNewsItem aNewsItem);
    }
}
