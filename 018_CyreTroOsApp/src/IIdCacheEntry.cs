namespace CyreTro.Os.App
{
    /// <summary>
    /// One record held by an IIdCache, found by the id of its Entry.
    /// </summary>
    public interface IIdCacheEntry<T>
    {
        uint Id { get; }
        T Entry { get; }
    }
}
