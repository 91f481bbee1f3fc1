/*
 * Gives the artist line for a playlist item: an empty string for null, the localised "various
 * artists" text for a compilation, and otherwise the subtitle that
 * MediaMetadataSubtitleValueConverter makes from the item's metadata.
 */
using System;
using System.Globalization;
using Android.App;
using Kazoo.Core.Playlists;
using Kazoo.Core.ValueConverters;
using MvvmCross.Platform.Converters;
using CyreTro.Os.App;

namespace KazooAndroid.ValueConverters
{
    public class CompilationAlbumArtistValueConverter : MvxValueConverter<IPlaylistItem, String>
    {
        protected override string Convert(IPlaylistItem value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                if (value.IsCompilation)
                {
                    return Application.Context.GetString(Resource.String.kVariousArtists);
                }
                else
                {
                    var m = new MediaMetadataSubtitleValueConverter();
                    // The inner converter's result is turned into text with ToString.
                    return m.Convert(value.Metadata, typeof(IMediaMetadata), null, null).ToString();
                }
            }
            return String.Empty;
        }
    }
}
