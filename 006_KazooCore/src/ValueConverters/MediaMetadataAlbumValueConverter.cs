/*
 * Returns an album name from media metadata, preferring the album title tag and falling back to
 * the album tag. Null metadata, or metadata with neither tag, gives empty text.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataAlbumValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // When both tags exist, album title wins.
            var metadata = value[tm.Audio.AlbumTitle] ?? value[tm.Audio.Album];

			if( metadata == null)
			{
				return string.Empty;
			}	

            return metadata.Value;
        }
    }
}
