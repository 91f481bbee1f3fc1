/*
 * Converts a preset item to a display title, taking the first present tag from audio title, album
 * title, artist, then container title.
 */
using MvvmCross.Platform;
using MvvmCross.Platform.Converters;

using CyreTro.Os.App;

using System;
using System.Globalization;

namespace Kazoo.Core
{
    public class MediaPresetItemTitleValueConverter : MvxValueConverter<MediaPresetItem, string>
    {
        protected override string Convert(MediaPresetItem value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                // A null item shows "...", while an item with none of the four tags gives an empty
                // string.
                return "...";
            }

            IModel model = Mvx.Resolve<IModel>();
            ITagManager tagManager = model.TagManager;
            IMediaValue v = value.Metadata[tagManager.Audio.Title] ??
                value.Metadata[tagManager.Audio.AlbumTitle] ??
                value.Metadata[tagManager.Audio.Artist] ??
                value.Metadata[tagManager.Container.Title];
            return v == null ? string.Empty : v.Value;
        }
    }
}
