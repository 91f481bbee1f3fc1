namespace CyreTro.Os.App
{
    /// <summary>
    /// Global realm, for tags that belong to no one kind of media; the audio, video, image and
    /// playlist realms look up their names here too. Ids 50 to 99.
    /// </summary>
    internal class TagRealmGlobal : TagRealmBase, ITagRealmGlobal
    {
        public TagRealmGlobal(ITagManagerInitialiser aInitialiser)
        {
            Add(hash, aInitialiser);
        }

        public ITag Hash
        {
            get
            {
                return hash;
            }
        }

        private static readonly ITag hash = Tag.CreateTagText(50, TagRealm.Global, "hash");
    }
}
