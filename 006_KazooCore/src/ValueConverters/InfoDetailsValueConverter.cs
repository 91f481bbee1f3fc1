/*
 * Builds a one-line audio format summary from an IInfoDetails: codec, sample rate, bit depth for
 * lossless streams only, and bit rate, with each figure scaled to a readable unit. Null, disabled
 * or entirely blank details give empty text.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InfoDetailsValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IInfoDetails, string>
    {
        protected override string Convert(IInfoDetails value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.Enabled)
            {
                return string.Empty;
            }

            // A record that exists but is blank (no codec and every numeric field zero) shows
            // nothing instead of a row of zero figures.
            if (string.IsNullOrEmpty(value.CodecName) && value.SampleRate == 0 && value.BitDepth == 0 && value.BitRate == 0)
            {
                return string.Empty;
            }

            // Sample rate arrives in Hz. For example, 44100 becomes 44.1 kHz without rounding,
            // while 2822400 becomes 2822.4, crosses 1000 and is rounded to 2.8 MHz.
            double sampleRate = value.SampleRate / 1000.0;
            string sampleRateMultiplier = "kHz";
            if (sampleRate >= 1000.0)
            {
                sampleRate = Math.Round(sampleRate / 1000.0, 1);
                sampleRateMultiplier = "MHz";
            }

            // Bit rate uses the same scaling. For example, 1411200 becomes 1411.2 and then 1.4
            // Mbps.
            double bitRate = value.BitRate / 1000.0;
            string bitRateMultiplier = "kbps";
            if (bitRate >= 1000.0)
            {
                bitRate = Math.Round(bitRate / 1000.0, 1);
                bitRateMultiplier = "Mbps";
            }

            // string.Format uses the current culture for the decimal figures. A lossless example
            // reads "FLAC 44.1 kHz/16 bit 1.4 Mbps".
            if (value.Lossless)
            {
                return string.Format("{0} {1} {2}/{3} bit {4} {5}", value.CodecName, sampleRate, sampleRateMultiplier, value.BitDepth, bitRate, bitRateMultiplier);
            }
            else
            {
                return string.Format("{0} {1} {2} {3} {4}", value.CodecName, sampleRate, sampleRateMultiplier, bitRate, bitRateMultiplier);
            }
        }
    }
}
