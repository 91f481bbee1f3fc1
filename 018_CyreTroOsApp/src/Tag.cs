namespace CyreTro.Os.App
{
    /// <summary>
    /// A tag made through one of the static creators, which fix whether its values are text,
    /// numbers, keys, searchable text or text that may start with an article.
    /// </summary>
    public class Tag : ITag
    {
        private enum EKind
        {
            Text,
            Numeric,
            Key,
            Searchable,
            Articled
        }

        private readonly EKind iKind;

        private Tag(uint aId, TagRealm aRealm, string aName, EKind aKind)
        {
            Id = aId;
            Realm = aRealm;
            Name = aName;
            iKind = aKind;
            FullName = aRealm.ToString().ToLowerInvariant() + "." + aName;
        }

        public static ITag CreateTagText(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, EKind.Text);
        }

        public static ITag CreateTagNumeric(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, EKind.Numeric);
        }

        public static ITag CreateTagKey(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, EKind.Key);
        }

        public static ITag CreateTagSearchable(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, EKind.Searchable);
        }

        public static ITag CreateTagArticled(uint aId, TagRealm aRealm, string aName)
        {
            return new Tag(aId, aRealm, aName, EKind.Articled);
        }

        public uint Id { get; }

        public TagRealm Realm { get; }

        public string Name { get; }

        public string FullName { get; }

        public bool IsNumeric => iKind == EKind.Numeric;

        public bool IsArticled => iKind == EKind.Articled;

        public override string ToString()
        {
            return FullName;
        }

        /// <summary>
        /// Tags are equal by id, so a datum made with one tag manager's tags is read with another's.
        /// </summary>
        public override bool Equals(object aObject)
        {
            return (aObject as ITag)?.Id == Id;
        }

        public override int GetHashCode()
        {
            return (int)Id;
        }
    }
}
