using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A track's metadata as a device reports it; null metadata is reported as disabled.
    /// </summary>
    public class InfoMetadata : IInfoMetadata
    {
        public InfoMetadata(IMediaMetadata aMetadata)
        {
            Metadata = aMetadata;
        }

        public bool Enabled => Metadata != null;
        public IMediaMetadata Metadata { get; }
    }
}
