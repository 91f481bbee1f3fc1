/*
 * Returns true only when metadata is null and false once any metadata is bound. It is the inverse
 * of the HideOnNonNull converter.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataHideOnNullValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, bool>
    {
        protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null;
        }
    }
}
