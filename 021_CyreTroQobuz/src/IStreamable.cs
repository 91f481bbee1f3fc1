/*
 * A settable streaming permission and its numeric start time, inherited by ITrack.
 */
namespace CyreTro.Qobuz
{
    public interface IStreamable
    {
        bool AllowStreaming  { get; set; }
        long StreamStartDate { get; set; }
    }
}
