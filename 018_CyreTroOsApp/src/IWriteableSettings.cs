namespace CyreTro.Os.App
{
    /// <summary>
    /// Settings that can also be stored by key.
    /// </summary>
    public interface IWriteableSettings : ISettings
    {
        void Set(string aKey, string aValue);
    }
}
