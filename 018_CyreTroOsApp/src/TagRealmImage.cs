/*
 * Declares six image tags, ids 800 to 805, and passes the global realm to the base class. title is
 * searchable, width and height are numeric, and the rest are text. Each tag is handed with the
 * initialiser to the base Add and read back through a matching property.
 */
using System;

namespace CyreTro.Os.App
{
    internal class TagRealmImage : TagRealmBase, ITagRealmImage
    {
        public TagRealmImage(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {
            // Added in id order, from 800 to 805.
            Add(type, aInitialiser);
            Add(title, aInitialiser);
            Add(embedded, aInitialiser);
            Add(codec, aInitialiser);
            Add(width, aInitialiser);
            Add(height, aInitialiser);
        }

        #region ITagRealmImage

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

        public ITag Embedded
        {
            get
            {
                return embedded;
            }
        }

        public ITag Codec
        {
            get
            {
                return codec;
            }
        }

        public ITag Width
        {
            get
            {
                return width;
            }
        }

        public ITag Height
        {
            get
            {
                return height;
            }
        }

        #endregion //ITagRealmImage

        // id >= 800 && < 900

        private static readonly ITag type = Tag.CreateTagText(800, TagRealm.Image, "type");

        /// <summary>
        /// The same name title as in other realms, but the id 801 and the realm differ, so it does
        /// not collide in the id lookup.
        /// </summary>
        private static readonly ITag title = Tag.CreateTagSearchable(801, TagRealm.Image, "title");
        
        private static readonly ITag embedded = Tag.CreateTagText(802, TagRealm.Image, "embedded");
        
        private static readonly ITag codec = Tag.CreateTagText(803, TagRealm.Image, "codec");
        
        /// <summary>
        /// width and height are the only numeric tags in this realm.
        /// </summary>
        private static readonly ITag width = Tag.CreateTagNumeric(804, TagRealm.Image, "width");
        
        private static readonly ITag height = Tag.CreateTagNumeric(805, TagRealm.Image, "height");
    }
}
