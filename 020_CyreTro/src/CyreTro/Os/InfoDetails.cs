using CyreTro.Os.App;

namespace CyreTro.Os
{
    /// <summary>
    /// The coding of a track as a device reports it. Disabled is the value before any report.
    /// </summary>
    public class InfoDetails : IInfoDetails
    {
        public static readonly InfoDetails Disabled = new InfoDetails(false, 0, 0, 0, 0, false, null);

        public InfoDetails(bool aEnabled, uint aDuration, uint aBitRate, uint aBitDepth, uint aSampleRate, bool aLossless, string aCodecName)
        {
            Enabled = aEnabled;
            Duration = aDuration;
            BitRate = aBitRate;
            BitDepth = aBitDepth;
            SampleRate = aSampleRate;
            Lossless = aLossless;
            CodecName = aCodecName;
        }

        public bool Enabled { get; }
        public uint Duration { get; }
        public uint BitRate { get; }
        public uint BitDepth { get; }
        public uint SampleRate { get; }
        public bool Lossless { get; }
        public string CodecName { get; }
    }
}
