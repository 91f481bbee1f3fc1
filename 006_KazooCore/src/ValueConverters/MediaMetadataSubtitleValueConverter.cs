/*
 * Builds a subtitle for media metadata. An availability tag holding parsable ticks becomes a
 * relative time through MomentValueConverter.FormatMoment. Otherwise the first present of artist,
 * album artist, composer, track and description is shown, and artist items hide a subtitle that
 * repeats their title.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataSubtitleValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

			// Availability text that does not parse as a long falls through to the normal tag
			// chain.
			if( value[tm.Audio.Availability] != null )
			{   
				var m = new MomentValueConverter();
                long ticks;
				if (long.TryParse(value[tm.Audio.Availability].Value, out ticks ))
				{
                    var tuneInStartTime = new DateTime(ticks);
					return m.FormatMoment(DateTime.Now, tuneInStartTime);
				}
			}

            // Empty text results only when none of these five tags exists.
            var metadata = value[tm.Audio.Artist] ?? value[tm.Audio.AlbumArtistName] ?? value[tm.Audio.Composer] ?? value[tm.Audio.Track] ?? value[tm.Audio.Description];
            if (metadata == null)
            {
                return string.Empty;
            }

            // For artist items, the subtitle is dropped when it equals the title picked by
            // MediaMetadataTitleValueConverter.
            if ((value is IMediaDatum) && tm.IsArtist(value as IMediaDatum))
            {
                var title = new MediaMetadataTitleValueConverter().Convert(value, targetType, parameter, culture) as string;
                if (title == metadata.Value)
                {
                    return string.Empty;
                }
            }

            return metadata.Value;
        }
    }
}
