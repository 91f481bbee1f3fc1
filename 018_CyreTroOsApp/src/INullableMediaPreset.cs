namespace CyreTro.Os.App
{
    /// <summary>
    /// A preset or none, for watchables whose value may have no preset.
    /// </summary>
    public interface INullableMediaPreset
    {
        bool HasValue { get; }
        IMediaPreset Value { get; }
    }
}
