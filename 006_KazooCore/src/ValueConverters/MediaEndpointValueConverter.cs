/*
 * Shows a media endpoint's name. When the endpoint is not available, a localised "Media server
 * unavailable" note is appended in parentheses.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaEndpointValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<MediaEndpointItem, string>
    {
        private const string kMediaServerUnavailable = "media_server_unavailable";
        /// <summary>
        /// Cached text provider, filled on first use by the TextProvider property.
        /// </summary>
        ILocalisedTextProvider iTextProvider;

        protected override string Convert(MediaEndpointItem value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.Available ? value.Name : string.Format("{0} ({1})", value.Name, TextProvider.Text(kMediaServerUnavailable, "Media server unavailable"));
        }

        private ILocalisedTextProvider TextProvider
        {
            get
            {
                // Resolution happens once per converter instance; later calls reuse the cached
                // provider.
                iTextProvider = iTextProvider ?? Mvx.Resolve<ILocalisedTextProvider>();
                return iTextProvider;
            }
        }
    }
}
