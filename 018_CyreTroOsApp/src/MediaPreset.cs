using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// Base of the presets: subclasses fill in the metadata and state, and say how to play and
    /// identify the preset.
    /// </summary>
    public abstract class MediaPreset : MediaMetadata, IMediaPreset
    {
        protected MediaPreset()
        {
        }

        /// <summary>
        /// Starts with a copy of the given metadata; the state is left for the subclass to set.
        /// </summary>
        protected MediaPreset(IMediaMetadata aMetadata)
            : base(aMetadata)
        {
        }

        public uint Index { get; protected set; }
        public bool Playing { get; protected set; }
        public bool Selected { get; protected set; }
        public bool Buffering { get; protected set; }

        public abstract Task Play();

        public abstract IMediaPresetIdentifier CreateIdentifier();
    }
}
