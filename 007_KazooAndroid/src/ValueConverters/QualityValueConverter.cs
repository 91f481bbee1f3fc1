/*
 * Maps a stream quality to the URI of a badge drawable in the app's package. Medium quality gets
 * the quality_cd image and high quality the quality_hd image. Every other quality yields an empty
 * string instead of a URI.
 */
using System;
using System.Globalization;

using Kazoo.Core.ValueConverters;

using MvvmCross.Platform.Converters;

namespace KazooAndroid.ValueConverters
{
    public class QualityValueConverter : MvxValueConverter<EQuality, string>
    {
        protected override string Convert(EQuality aState, Type targetType, object parameter, CultureInfo culture)
        {
            switch (aState)
            {
                case EQuality.EQ_Medium:
                    return string.Format("android.resource://{0}/drawable/{1}", "uk.co.peldevio.kazoo2", "quality_cd");
                case EQuality.EQ_High:
                    return string.Format("android.resource://{0}/drawable/{1}", "uk.co.peldevio.kazoo2", "quality_hd");
                default:
                    return string.Empty;
            };
        }
    }
}
