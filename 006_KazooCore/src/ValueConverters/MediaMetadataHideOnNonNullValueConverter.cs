/*
 * Returns true whenever metadata is present and false for null. It is the exact inverse of the
 * HideOnNull converter.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataHideOnNonNullValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, bool>
    {
        protected override bool Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }
    }
}
