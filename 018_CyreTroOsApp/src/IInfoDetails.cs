namespace CyreTro.Os.App
{
    /// <summary>
    /// How the playing track is coded. Duration is in seconds (0 for a stream with no end),
    /// SampleRate in Hz and BitRate in bits per second. Enabled is false when the device reports
    /// none.
    /// </summary>
    public interface IInfoDetails
    {
        bool Enabled { get; }
        uint Duration { get; }
        uint BitRate { get; }
        uint BitDepth { get; }
        uint SampleRate { get; }
        bool Lossless { get; }
        string CodecName { get; }
    }
}
