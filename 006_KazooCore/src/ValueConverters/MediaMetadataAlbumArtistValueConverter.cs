/*
 * Returns the album artist name from media metadata, or empty text for null metadata or a missing
 * tag.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataAlbumArtistValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        /// <summary>
        /// Each converter instance creates its own TagManager for tag keys instead of resolving the
        /// model.
        /// </summary>
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var metadata = value[tm.Audio.AlbumArtistName];

            return (metadata == null) ? string.Empty : metadata.Value;
        }
    }
}
