/*
 * Maps a media preset item to an android.resource URI naming a drawable in the app package, so a
 * binding can show an icon for the item's input type.
 */
using System;
using System.Globalization;
using Kazoo.Core;
using CyreTro;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace KazooAndroid
{
    public class InputTypeImageValueConverter :
    MvxValueConverter<MediaPresetItem, string>
    {
        protected override string Convert(MediaPresetItem value,
                                          Type targetType,
                                          object parameter,
                                          CultureInfo culture)
        {
            // Fallback drawable name, used when the item or its metadata is null.
            string name = "input_type_default";
            if (value?.Metadata != null)
            {
                name = new TagManager().GetExternalInputImageName(value.Metadata);
            }
            return string.Format("android.resource://{0}/drawable/{1}", "uk.co.peldevio.kazoo2", name);
        }
    }
}
