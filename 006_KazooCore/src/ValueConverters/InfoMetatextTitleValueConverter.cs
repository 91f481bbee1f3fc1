/*
 * Picks the first available of title, album title, artist and container title from enabled
 * metatext. It returns empty text when the metatext is null, disabled or has none of those tags.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InfoMetatextTitleValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IInfoMetatext, string>
    {
        protected override string Convert(IInfoMetatext value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !value.Enabled)
            {
                return string.Empty;
            }

            var resolver = Mvx.Resolve<IModel>();
            var tagManager = resolver.TagManager;
            
            // Order decides the result. For example, metatext holding only artist and container
            // title shows the artist.
            var metatext = value.Metatext[tagManager.Audio.Title] ??
                           value.Metatext[tagManager.Audio.AlbumTitle] ??
                           value.Metatext[tagManager.Audio.Artist] ??
                           value.Metatext[tagManager.Container.Title];
            
            return metatext == null ? string.Empty : metatext.Value;
        }
    }
}
