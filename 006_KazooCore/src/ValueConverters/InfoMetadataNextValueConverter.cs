/*
 * Formats enabled info metadata as "title - artist". Album artist fills in for the second part
 * when there is no artist. Without a title the result is empty text; with a title but neither
 * artist tag it is the title alone.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InfoMetadataNextValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IInfoMetadata, string>
    {
        protected override string Convert(IInfoMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.Enabled)
            {
                return string.Empty;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;

            var title = value.Metadata[tagManager.Audio.Title];
            // Album artist is consulted only when the artist lookup returns null, not when the
            // artist tag holds an empty value.
            var subtitle = value.Metadata[tagManager.Audio.Artist] ?? value.Metadata[tagManager.Audio.AlbumArtistName];

            if (title == null)
            {
                return string.Empty;
            }

            if (subtitle == null)
            {
                return title.Value;
            }

            return string.Format("{0} - {1}", title.Value, subtitle.Value);
        }
    }
}
