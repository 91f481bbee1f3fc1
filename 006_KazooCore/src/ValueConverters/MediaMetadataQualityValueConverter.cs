/*
 * Classifies media metadata into a quality band from its sample rate, bit depth, weight and codec
 * tags. Items not judged lossless are EQ_Low. Lossless items are EQ_High above 44.1 kHz or 16 bit
 * and EQ_Medium otherwise. They are EQ_Unknown when either figure is non-standard; null metadata
 * is also EQ_Unknown.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataQualityValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, EQuality>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override EQuality Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return EQuality.EQ_Unknown;
            }

            uint sampleRate = 0;
            string sampleRateVal = string.Empty;
            if (value[tm.Audio.Samplerate] != null)
            {
                sampleRateVal = value[tm.Audio.Samplerate].Value;
            }

            // A missing or unparsable sample rate leaves 0, which the lossless checks accept as a
            // valid value.
            uint.TryParse(sampleRateVal, out sampleRate);

            uint bitDepth = 0;
            string bitDepthVal = string.Empty;
            if (value[tm.Audio.Bitdepth] != null)
            {
                bitDepthVal = value[tm.Audio.Bitdepth].Value;
            }

            uint.TryParse(bitDepthVal, out bitDepth);

            // Lossless is inferred from weight only when a URI tag exists and the weight reads
            // "lossless" in any letter case, or exactly "Hi-Res".
            bool lossless = false;
            if (value[tm.Audio.Uri] != null)
            {
                var uri = value[tm.Audio.Uri].Value;
                if (value[tm.Audio.Weight] != null)
                {
                    var weight = value[tm.Audio.Weight].Value;
                    lossless = (weight.ToUpperInvariant() == "LOSSLESS" || weight == "Hi-Res");
                }
            }

            string codec = string.Empty;
            if (value[tm.Audio.Codec] != null)
            {
                codec = value[tm.Audio.Codec].Value;
                // A flac or alac codec marks the item lossless regardless of weight. This match is
                // case-sensitive, so "FLAC" does not count.
                switch (value[tm.Audio.Codec].Value)
                {
                    case "flac":
                    case "alac":
                        lossless = true;
                        break;
                }
            }

            if (lossless)
            {
                // Only the listed rates pass. For example, a lossless item at 32000 or 352800
                // returns EQ_Unknown.
                switch (sampleRate)
                {
                    case 0:
                    case 44100:
                    case 48000:
                    case 88200:
                    case 96000:
                    case 176400:
                    case 192000:
                        break;
                    default:
                        return EQuality.EQ_Unknown;
                }

                // Bit depths other than 0, 16 or 24 (for example 32) also give EQ_Unknown.
                switch (bitDepth)
                {
                    case 0:
                    case 16:
                    case 24:
                        break;
                    default:
                        return EQuality.EQ_Unknown;
                }

                // For example, 44100/16 and 0/0 give EQ_Medium, while 96000/16 or 44100/24 give
                // EQ_High.
                if (sampleRate > 44100 || bitDepth > 16)
                {
                    return EQuality.EQ_High;
                }
                else
                {
                    return EQuality.EQ_Medium;
                }
            }

            // Anything not judged lossless, including items with neither codec nor weight tags,
            // lands here.
            return EQuality.EQ_Low;
        }
    }
}
