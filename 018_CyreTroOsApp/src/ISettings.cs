namespace CyreTro.Os.App
{
    /// <summary>
    /// Stored settings read as text by key.
    /// </summary>
    public interface ISettings
    {
        string this[string aKey] { get; }
    }
}
