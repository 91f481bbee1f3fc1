namespace CyreTro.Os.App
{
    /// <summary>
    /// Names a preset so that it can be found again, for example to insert after or delete it.
    /// </summary>
    public interface IMediaPresetIdentifier
    {
        string Id { get; }
    }
}
