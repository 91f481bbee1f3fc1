/*
 * Returns the track tag's text from media metadata unparsed. It gives empty text when the metadata
 * is null or has no track tag.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataTrackNumberValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            var metadata = value[tm.Audio.Track];
            
            return metadata == null ? string.Empty : metadata.Value;
        }
    }
}
