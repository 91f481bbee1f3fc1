/*
 * Seven string constants naming transport states, held as plain strings rather than as an enum.
 */
namespace CyreTro.Os.App
{
    public class TransportState
    {
        public const string kPlaying = "Playing";
        public const string kStopped = "Stopped";
        public const string kPaused = "Paused";
        public const string kBuffering = "Buffering";
        public const string kWaiting = "Waiting";
        public const string kSuspended = "Suspended";
        public const string kUnknown = "Unknown";
    }
}
