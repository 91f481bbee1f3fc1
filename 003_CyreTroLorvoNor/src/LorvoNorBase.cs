/*
 * Defines the shapes that category and channel replies are read into, plus the public interfaces
 * that callers see. A categories reply is a list of groups, and each group holds its categories. A
 * channels reply is a list of groups tagged with a category id string, and each group holds its
 * channels. The concrete classes have no access modifier, so they are internal, and the client
 * hands them out only as ICategory and IChannel.
 */
using System.Collections.Generic;

namespace CyreTro.LorvoNor
{
    class CategoriesResult : List<CategoryList>
    {

    }

    class ChannelsResult : List<ChannelList>
    {
    }

    class CategoryList
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
        public List<Category> Categories { get; set; }
    }

    class Category : ICategory
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Image { get; set; }
    }

    class ChannelList
    {
        /// <summary>
        /// GetChannels compares this to its category id argument to pick which groups' channels it
        /// returns.
        /// </summary>
        public string Category { get; set; }
        public List<Channel> Channels { get; set; }
    }

    class Channel : IChannel
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
        public bool Active { get; set; }
        public Dictionary<string, string> RecentTrackFeeds { get; set; }
        public Dictionary<string, string> Streams { get; set; }
    }

    public interface ICategory
    {
        string Id { get; set; }
        string Name { get; set; }
        string Image { get; set; }
    }

    public interface IChannel
    {
        string Id { get; set; }
        string Title { get; set; }
        string Description { get; set; }
        string Image { get; set; }
        bool Active { get; set; }
        Dictionary<string, string> RecentTrackFeeds { get; set; }
        Dictionary<string, string> Streams { get; set; }
    }
}
