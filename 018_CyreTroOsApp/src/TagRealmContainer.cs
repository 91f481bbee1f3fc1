/*
 * Declares four text tags for containers, ids 400 to 403, exposes each as a property, and passes
 * each with the initialiser to the base Add; no global realm is given to the base class.
 */
namespace CyreTro.Os.App
{
    internal class TagRealmContainer : TagRealmBase, ITagRealmContainer
    {
        public TagRealmContainer(ITagManagerInitialiser aInitialiser)
        {
            // id is registered first even though its id, 403, is the highest of the four.
            Add(id, aInitialiser);
            Add(title, aInitialiser);
            Add(description, aInitialiser);
            Add(artwork, aInitialiser);
        }

        #region ITagRealmContainer

        public ITag Id
        {
            get
            {
                return id;
            }
        }

        public ITag Title
        {
            get
            {
                return title;
            }
        }

        public ITag Description
        {
            get
            {
                return description;
            }
        }

        public ITag Artwork
        {
            get
            {
                return artwork;
            }
        }
        #endregion //ITagRealmContainer

        // id >= 400 && < 500

        private static readonly ITag title = Tag.CreateTagText(400, TagRealm.Container, "title");

        private static readonly ITag description = Tag.CreateTagText(401, TagRealm.Container, "description");
        private static readonly ITag artwork = Tag.CreateTagText(402, TagRealm.Container, "artwork");

        private static readonly ITag id = Tag.CreateTagText(403, TagRealm.Container, "id");
    }
}
