using System;
using System.Globalization;

using Kazoo.Core;
using Kazoo.Core.ValueConverters;

using MvvmCross.Platform.Converters;

using CyreTro.Os.App;

namespace KazooAndroid.ValueConverters
{
    public class PinsArtworkValueConverter : MvxValueConverter<IMediaMetadata, string>
    {
        /// <summary>
        /// External input pins get a bundled drawable named from the pin value; everything else
        /// falls back to the generic artwork converter.
        /// </summary>
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null item gives a null image path.
            if (value == null)
            {
                return null;
            }
            TagManager manager = new TagManager();
            // Audio artwork wins; container artwork is used only when the audio tag is absent.
            IMediaValue pin = value[manager.Audio.Artwork] ?? value[manager.Container.Artwork];
            if (pin?.Value?.StartsWith("external://") == true)
            {
                string image = new TagManager().GetExternalInputImageName(pin.Value);
                return string.Format("android.resource://{0}/drawable/{1}", "uk.co.peldevio.kazoo2", image);
            }
            return (string)new MediaMetadataArtworkValueConverter().Convert(value, targetType, parameter, culture);
        }
    }

}
