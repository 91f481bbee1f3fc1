/*
 * Declares five text tags for pins, ids 3000 to 3004, registers them in id order through the base
 * Add with the initialiser, and exposes each as a property. The base class gets no global realm.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TagRealmPins : TagRealmBase, ITagRealmPins
    {
        public TagRealmPins(ITagManagerInitialiser aInitialiser)
        {
            Add(uri, aInitialiser);
            Add(mode, aInitialiser);
            Add(type, aInitialiser);
            Add(title, aInitialiser);
            Add(shuffle, aInitialiser);
        }

        #region ITagRealmPins
        public ITag Uri
        {
            get
            {
                return uri;
            }
        }

        public ITag Mode
        {
            get
            {
                return mode;
            }
        }

        public ITag Type
        {
            get
            {
                return type;
            }
        }

        public ITag Title
        {
            get
            {
                return title;
            }
        }

        public ITag Shuffle
        {
            get
            {
                return shuffle;
            }
        }
        #endregion //ITagRealmPins

        // pin
        private static readonly ITag uri = Tag.CreateTagText(3000, TagRealm.Pins, "uri");
        /// <summary>
        /// The ids continue from uri's 3000 with no gaps; shuffle is a text tag like the others,
        /// not a numeric one.
        /// </summary>
        private static readonly ITag mode = Tag.CreateTagText(3001, TagRealm.Pins, "mode");
        private static readonly ITag type = Tag.CreateTagText(3002, TagRealm.Pins, "type");
        private static readonly ITag title = Tag.CreateTagText(3003, TagRealm.Pins, "title");
        private static readonly ITag shuffle = Tag.CreateTagText(3004, TagRealm.Pins, "shuffle");
    }
}
