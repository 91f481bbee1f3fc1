namespace CyreTro.Os.App
{
    /// <summary>
    /// The metadata a device reports for a track. Enabled is false when the device reports none.
    /// </summary>
    public interface IInfoMetadata
    {
        bool Enabled { get; }
        IMediaMetadata Metadata { get; }
    }
}
