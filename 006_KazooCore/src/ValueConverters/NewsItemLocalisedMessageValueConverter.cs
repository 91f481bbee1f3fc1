/*
 * Returns a news item's localised message unchanged, even if it is null. When no item is bound,
 * the result is empty text.
 */
using System;
using System.Globalization;
using Kazoo.Core.Models.Newsfeed;

namespace Kazoo.Core.ValueConverters
{
    public class NewsItemLocalisedMessageValueConverter : MvvmCross.Platform.Converters.MvxValueConverter<IModelNewsItem, string>
    {
        protected override string Convert(IModelNewsItem value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return value.LocalisedMessage;
            }
            return string.Empty;
        }
    }
}
