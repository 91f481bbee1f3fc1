using System.Collections.Generic;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Holds a realm's tags by full name. Each tag a realm adds is also handed to the manager's
    /// initialiser, which indexes it by id.
    /// </summary>
    public abstract class TagRealmBase : ITagRealm
    {
        private readonly Dictionary<string, ITag> iTags;
        private readonly ITagRealm iGlobal;

        protected TagRealmBase()
        {
            iTags = new Dictionary<string, ITag>();
        }

        protected TagRealmBase(ITagRealmGlobal aGlobal)
            : this()
        {
            iGlobal = aGlobal;
        }

        protected void Add(ITag aTag, ITagManagerInitialiser aInitialiser)
        {
            iTags.Add(aTag.FullName, aTag);
            aInitialiser.Add(aTag);
        }

        public ITag this[string aFullName]
        {
            get
            {
                ITag tag;
                if (iTags.TryGetValue(aFullName, out tag))
                {
                    return tag;
                }
                return iGlobal?[aFullName];
            }
        }
    }
}
