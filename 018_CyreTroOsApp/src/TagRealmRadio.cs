/*
 * Declares six radio text tags in two blocks, 1000 to 1003 and 1100 to 1101, and exposes each as a
 * property. Each is handed with the initialiser to the base Add, and no global realm is passed to
 * the base class.
 */
namespace CyreTro.Os.App
{
    internal class TagRealmRadio : TagRealmBase, ITagRealmRadio
    {
        public TagRealmRadio(ITagManagerInitialiser aInitialiser)
        {
            // Added in id order, from the first block through to the second.
            Add(host, aInitialiser);
            Add(schedule, aInitialiser);
            Add(slogan, aInitialiser);
            Add(network, aInitialiser);
            Add(show, aInitialiser);
            Add(station, aInitialiser);
        }

        #region ITagRealmRadio

        /// <summary>
        /// Returns tag 1000, the lowest radio id.
        /// </summary>
        public ITag Host
        {
            get
            {
                return host;
            }
        }

        public ITag Schedule
        {
            get
            {
                return schedule;
            }
        }

        public ITag Slogan
        {
            get
            {
                return slogan;
            }
        }

        public ITag Network
        {
            get
            {
                return network;
            }
        }

        public ITag Show
        {
            get
            {
                return show;
            }
        }

        public ITag Station
        {
            get
            {
                return station;
            }
        }

        #endregion //ITagRealmRadio

        private static readonly ITag host = Tag.CreateTagText(1000, TagRealm.Radio, "host");
        private static readonly ITag schedule = Tag.CreateTagText(1001, TagRealm.Radio, "schedule");
        private static readonly ITag slogan = Tag.CreateTagText(1002, TagRealm.Radio, "slogan");
        private static readonly ITag network = Tag.CreateTagText(1003, TagRealm.Radio, "network");

        /// <summary>
        /// show and station open a second block at 1100, so 1004 to 1099 go unused.
        /// </summary>
        private static readonly ITag show = Tag.CreateTagText(1100, TagRealm.Radio, "show");
        private static readonly ITag station = Tag.CreateTagText(1101, TagRealm.Radio, "station");
    }
}
