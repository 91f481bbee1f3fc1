/*
 * Returns the track artist, or the composer when there is no artist tag. If that name equals the
 * album artist, empty text is returned instead so the same name is not shown twice.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataArtistOrComposerValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var metadata = value[tm.Audio.Artist] ?? value[tm.Audio.Composer];
            IMediaValue albumArtist = null;
            // A metadata parameter supplies the album artist to compare against. Any other
            // parameter falls back to the item's own album artist tag.
            if (parameter != null && parameter is IMediaMetadata)
            {
                albumArtist = ((IMediaMetadata)parameter)[tm.Audio.AlbumArtistName];
            }
            else
            {
                albumArtist = value[tm.Audio.AlbumArtistName];
            }
            
            var mdValue = (metadata == null) ? string.Empty : metadata.Value;
            var albumArtistValue = (albumArtist == null) ? string.Empty : albumArtist.Value;
            // Missing values compare as empty text. For example, no artist and no album artist
            // gives empty text, and artist "A" with album artist "B" gives "A".
            return mdValue != albumArtistValue ? mdValue : string.Empty;
        }
    }
}
