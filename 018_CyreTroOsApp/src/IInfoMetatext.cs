namespace CyreTro.Os.App
{
    /// <summary>
    /// The text a stream carries about what is playing. Enabled is false when there is none.
    /// </summary>
    public interface IInfoMetatext
    {
        bool Enabled { get; }
        IMediaMetadata Metatext { get; }
    }
}
