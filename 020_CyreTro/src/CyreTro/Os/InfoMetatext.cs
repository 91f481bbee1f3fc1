using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// A stream's text as a device reports it; null text is reported as disabled.
    /// </summary>
    public class InfoMetatext : IInfoMetatext
    {
        public InfoMetatext(IMediaMetadata aMetatext)
        {
            Metatext = aMetatext;
        }

        public bool Enabled => Metatext != null;
        public IMediaMetadata Metatext { get; }
    }
}
