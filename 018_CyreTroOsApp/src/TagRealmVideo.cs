/*
 * Passes the global realm to its base and declares no tags.
 */
namespace CyreTro.Os.App
{
    internal class TagRealmVideo : TagRealmBase, ITagRealmVideo
    {
        public TagRealmVideo(ITagManagerInitialiser aInitialiser, ITagRealmGlobal aGlobal)
            : base(aGlobal)
        {

        }
    }
}
