using System.Threading.Tasks;

namespace CyreTro.Os.App
{
    /// <summary>
    /// A playable entry such as a playlist track, radio preset, pin or source, with its metadata
    /// and its state when it was read.
    /// </summary>
    public interface IMediaPreset : IMediaMetadata
    {
        uint Index { get; }
        bool Playing { get; }
        bool Selected { get; }
        bool Buffering { get; }
        Task Play();
        IMediaPresetIdentifier CreateIdentifier();
    }
}
