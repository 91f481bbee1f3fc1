/*
 * Replay gain values for a track: the peak is held as a whole number, the gain as a double.
 */
namespace CyreTro.Qobuz
{
    public interface IAudioInfo
    {
        long ReplaygainTrackPeak { get; set; }
        double ReplaygainTrackGain { get; set; }
    }
}
