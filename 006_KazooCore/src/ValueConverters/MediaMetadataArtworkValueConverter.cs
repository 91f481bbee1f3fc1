/*
 * Returns artwork for media metadata: audio artwork first, then container artwork. A playlist
 * folder container without artwork gets the special folder URI. Null metadata or any other item
 * without artwork yields null.
 */
using System;
using System.Globalization;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class MediaMetadataArtworkValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IMediaMetadata, string>
    {
        private readonly ITagManager tm = new TagManager();
        
        protected override string Convert(IMediaMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            var metadata = value[tm.Audio.Artwork] ?? value[tm.Container.Artwork];
            if (metadata != null)
            {
                return metadata.Value;
            }

            // The folder check needs an IMediaDatum, so plain metadata without artwork goes
            // straight to null.
            if ((value is IMediaDatum) && tm.IsPlaylistFolderContainer(value as IMediaDatum))
            {
                return SpecialUri.SpecialFolderUri;
            }

            return null;
        }
    }
}
