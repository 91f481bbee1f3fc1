namespace CyreTro.Os.App
{
    /// <summary>
    /// What a realm constructor registers its tags with.
    /// </summary>
    public interface ITagManagerInitialiser
    {
        void Add(ITag aTag);
    }
}
