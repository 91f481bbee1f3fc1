/*
 * Produces a subtitle for enabled info metadata. An enabled IInfoMetatext passed as the converter
 * parameter wins if it carries a title. Otherwise the metadata's artist tag is used, and empty
 * text is the last resort.
 */
using System;
using System.Globalization;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core.ValueConverters
{
    public class InfoMetadataSubtitleValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IInfoMetadata, string>
    {
        protected override string Convert(IInfoMetadata value, Type targetType, object parameter, CultureInfo culture)
        {
            if(value == null || !value.Enabled)
            {
                return string.Empty;
            }

            var model = Mvx.Resolve<IModel>();
            var tagManager = model.TagManager;

            // Any parameter that is not an IInfoMetatext fails the as-cast and falls through to
            // the artist lookup. The same happens with a disabled or title-less metatext.
            if(parameter != null)
            { 
                var metatext = parameter as IInfoMetatext;
                if(metatext != null && metatext.Enabled)
                {
                    var metatextTitle = metatext.Metatext[tagManager.Audio.Title];
                    if(metatextTitle != null)
                    {
                        return metatextTitle.Value;
                    }
                }                
            }

            var artist = value.Metadata[tagManager.Audio.Artist];

            return artist == null ? string.Empty : artist.Value;
        }
    }
}
