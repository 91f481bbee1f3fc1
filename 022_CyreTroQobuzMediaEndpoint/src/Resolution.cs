/*
 * Holds a compile-time string constant that labels the high-resolution tier.
 */
namespace CyreTro.Qobuz.MediaEndpoint
{
    public static class Resolution
    {
        public const string kHigh = "Hi-Res";
    }
}
