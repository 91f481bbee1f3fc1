/*
 * Picks a display title from media metadata, trying audio title, album title, playlist title,
 * artist and container title in that order. Null metadata shows "..." as a placeholder, while
 * metadata with none of those tags shows empty text.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataTitleValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "...";
            }

            var metadata = value[tm.Audio.Title] ?? value[tm.Audio.AlbumTitle] ?? value[tm.Playlist.Title] ?? value[tm.Audio.Artist] ?? value[tm.Container.Title];

            return (metadata == null) ? string.Empty : metadata.Value;
        }
    }
}
