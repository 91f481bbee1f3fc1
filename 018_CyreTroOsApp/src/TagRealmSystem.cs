namespace CyreTro.Os.App
{
    /// <summary>
    /// System realm, within the ids up to TagManager.MaxSystemTagId (49).
    /// </summary>
    internal class TagRealmSystem : TagRealmBase, ITagRealmSystem
    {
        public TagRealmSystem(ITagManagerInitialiser aInitialiser)
        {
            Add(realm, aInitialiser);
            Add(folder, aInitialiser);
        }

        /// <summary>
        /// A text naming the kind of item, such as "Radio Info".
        /// </summary>
        public ITag Realm
        {
            get
            {
                return realm;
            }
        }

        /// <summary>
        /// Used as a type tag: the item is a folder of other items.
        /// </summary>
        public ITag Folder
        {
            get
            {
                return folder;
            }
        }

        private static readonly ITag realm = Tag.CreateTagText(1, TagRealm.System, "realm");
        private static readonly ITag folder = Tag.CreateTagText(2, TagRealm.System, "folder");
    }
}
