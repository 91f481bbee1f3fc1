/*
 * Holds an optional media preset; HasValue is true only when a non-null preset was given, so a
 * null argument also means no preset.
 */
namespace CyreTro.Os.App
{
    public class NullableMediaPreset : INullableMediaPreset
    {
        /// <summary>
        /// No preset.
        /// </summary>
        public NullableMediaPreset()
        {
        }

        public NullableMediaPreset(IMediaPreset aValue)
        {
            Value = aValue;
        }

        public bool HasValue => Value != null;

        public IMediaPreset Value { get; }
    }
}
