/*
 * Converts pin type, mode and response type enums to strings, each built from the enum member's
 * name in lowercase.
 */
namespace CyreTro.Os.App.Pins
{
    public static class PinExtensions
    {
        public static string ToTypeString(this EPinType pinType)
        {
            // Invariant lowercasing keeps the result the same under every culture, so
            // EPinType.Album gives "album".
            return pinType.ToString().ToLowerInvariant();
        }

        public static string ToModeString(this EPinMode pinMode)
        {
            return pinMode.ToString().ToLowerInvariant();
        }

        public static string ToResponseTypeString(this EPinResponseType pinResponseType)
        {
            return pinResponseType.ToString().ToLowerInvariant();
        }
    }
}
